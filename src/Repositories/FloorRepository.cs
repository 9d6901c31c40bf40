/*
 * Stores floors from the API in the local SQLite table FloorModel and reads them back, keyed by
 * location id and floor name. A caller can use Exists or GetFloor to check for a floor before
 * calling AddFloor, and DeleteAll empties the table.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using JalmeRio.Models;
using Xamarin.Essentials;
using JalmeRio.ApiModels;
using JalmeRio.Api;

namespace JalmeRio.Repositories
{
    public class FloorRepository
    {
        //repository to control what happens with the database

        //adds floor
        public static int AddFloor(ApiFloorResult floor, int locationId) 
        {
            var floormodel = new FloorModel
            {
                Name = floor.Naam,
                Location_Id = locationId,
                Username = ApiClient.Username
            };

            App.Database.Connection.Insert(floormodel);

            return floormodel.Id;
        }

        public static void DeleteAll()
        {
            App.Database.Connection.DeleteAll<FloorModel>();
        }

        public static List<FloorModel> GetAllWithLocation(int id)
        {
            return App.Database.Connection.Query<FloorModel>("SELECT * FROM FloorModel WHERE Location_Id = ?", id).ToList();
        }


        public static bool Exists(ApiFloorResult floor, int locationId)
        {
            // Matches on both location id and name, and any matching row makes this true.
            var result = App.Database.Connection.Query<FloorModel>("SELECT * FROM FloorModel WHERE Location_Id = ? AND Name = ?", locationId, floor.Naam);

            if (result.FirstOrDefault() != null)
            {
                return true;
            }
            return false;
        }

        public static FloorModel GetFloor(ApiFloorResult floor, int locationId)
        {
            var result = App.Database.Connection.Query<FloorModel>("SELECT * FROM FloorModel WHERE Location_Id = ? AND Name = ?", locationId, floor.Naam);

            return result.FirstOrDefault();
        }
    }
}
