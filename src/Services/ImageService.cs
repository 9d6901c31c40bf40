/*
 * Fetches project and map images from the API and keeps project photos on disk under
 * AppDataDirectory/projectimages. SaveAndGetPhotoById writes the bytes there and records the file
 * name in ProjectImageRepository under the API id, which is the record GetPhotoById later looks up
 * to rebuild the full path.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using JalmeRio.Api;
using JalmeRio.Helpers;
using JalmeRio.Interfaces;
using JalmeRio.Models;
using JalmeRio.Repositories;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalmeRio.Services
{
    public class ImageService
    {
        public static async Task<RotationResult> GetAndDownloadMapImage(string imageId)
        {
            return await ApiClient.DownloadFile("service_app.php/AppInno/image/" + imageId);
        }

        public static async Task<string> SaveAndGetPhotoById(int id, string fileName)
        {
            // Returns an empty string without touching disk or database when offline or when the
            // API gives no bytes; on success it returns only the file name, not the full path.
            if (await ApiClient.IsConnectionAvailable())
            {
                var imageContent = await ControleService.GetImageWithId(id);
                if (imageContent != null && imageContent.Length > 0)
                {
                    var folder = FileSystem.AppDataDirectory + @"/projectimages";
                    Directory.CreateDirectory(folder);

                    File.WriteAllBytes(folder + @"/" + fileName, imageContent);
                    ProjectImageRepository.Add(new ProjectImage
                    {
                        Api_Id = id,
                        Project_Id = ApiClient.ChosenProjectNumber,
                        Username = ApiClient.Username,
                        Path = fileName
                    });
                    
                    return fileName;
                }
            }

            return "";

        }

        public static string GetPhotoById(int id)
        {
            var folder = FileSystem.AppDataDirectory + @"/projectimages";

            var image = ProjectImageRepository.GetWithApiId(id);
            // Both the database record and the file must exist, so a record whose file was removed
            // yields an empty string.
            if (image != null && File.Exists(folder + @"/" + image.Path))
            {
                return folder + @"/" + image.Path;
            }

            return "";
        }
    }
}
