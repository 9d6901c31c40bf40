/*
 * Mirrors API locations into LocationModel rows tagged with the current username, and reads them
 * back by API id or all at once. AddLocation does no duplicate check, so callers use Exists, which
 * runs the same Api_Id query as Get.
 */
using System.Collections.Generic;
using System.Linq;
using JalmeRio.ApiModels;
using JalmeRio.Api;
using JalmeRio.Models;

namespace JalmeRio.Repositories
{
    public class LocationRepository
    {
        public static void AddLocation(ApiLocationResult location)
        {
            var l = new LocationModel()
            {
                Name = location.Naam,
                Api_Id = location.Id,
                Username = ApiClient.Username
            };

            App.Database.Connection.Insert(l);
        }

        public static void DeleteAll()
        {
            App.Database.Connection.DeleteAll<LocationModel>();
        }

        /// <summary>
        /// The id parameter is matched against Api_Id, not the local key. Returns null when it is
        /// absent.
        /// </summary>
        public static LocationModel Get(int id)
        {
            return App.Database.Connection.Query<LocationModel>("SELECT * FROM LocationModel WHERE Api_Id = ?", id).FirstOrDefault();
        }

        public static List<LocationModel> GetAll()
        {
            // There is no Username filter, so rows stored for every user are returned.
            return App.Database.Connection.Query<LocationModel>("SELECT * FROM LocationModel").ToList();
        }

        public static bool Exists(ApiLocationResult location)
        {
            if (App.Database.Connection.Query<LocationModel>("SELECT * FROM LocationModel WHERE Api_Id = ?", location.Id).FirstOrDefault() != null)
            {
                return true;
            }
            return false;
        }
    }
}
