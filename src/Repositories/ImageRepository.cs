/*
 * Saves drawing images downloaded from the API as ImageModel rows linked to a floor, a local file
 * path and the current user. It looks them up by API id, local id or floor. Exists checks by API
 * id so callers can avoid storing an image twice, since AddImage itself does not check.
 */
using System.Collections.Generic;
using System.Linq;
using JalmeRio.Api;
using JalmeRio.ApiModels;
using JalmeRio.Models;

namespace JalmeRio.Repositories
{
    public class ImageRepository
    {
        public static void AddImage(ApiImageResult image, int floorId, string downloadedPath, float scale)
        {
            var i = new ImageModel()
            {
                Name = image.Naam,
                Description = image.Omschrijving,
                Floor_Id = floorId,
                Api_Id = image.Id,
                Path = downloadedPath,
                Username = ApiClient.Username,
                Scale = scale < 0 ? 1 : scale
            };

            App.Database.Connection.Insert(i);
        }

        public static void DeleteAll()
        {
            App.Database.Connection.DeleteAll<ImageModel>();
        }

        public static ImageModel GetWithApiId(int apiId)
        {
            // Returns null when no image has this API id.
            return App.Database.Connection.Query<ImageModel>("SELECT * FROM ImageModel WHERE Api_Id = ?", apiId).FirstOrDefault();
        }

        public static ImageModel GetWithId(int id)
        {
            // Id here is the local row key, unlike Api_Id above.
            return App.Database.Connection.Query<ImageModel>("SELECT * FROM ImageModel WHERE Id = ?", id).FirstOrDefault();
        }

        public static List<ImageModel> GetAllWithFloor(int id)
        {
            return App.Database.Connection.Query<ImageModel>("SELECT * FROM ImageModel WHERE Floor_Id = ?", id).ToList();
        }

        public static bool Exists(ApiImageResult image)
        {
            if(GetWithApiId(image.Id) != null)
            {
                return true;
            }
            return false;
        }
    }
}
