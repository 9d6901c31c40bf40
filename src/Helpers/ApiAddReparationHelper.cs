/*
 * Fills an ApiAddReparation's before, after and edited-map byte fields for sending. For each
 * non-blank path it first asks ImageService for a stored path under the matching id (VoorId,
 * AfterId, EditedTekeningId) and reads that file directly. Only when that comes back blank does it
 * fall back to the Cache-folder lookup by file name that the other add helpers use.
 */
using JalmeRio.ApiModels;
using JalmeRio.Services;
using System.IO;
using System.Threading.Tasks;

namespace JalmeRio.Helpers
{
    public class ApiAddReparationHelper
    {
        public static async Task<ApiAddReparation> CreateBytesFromPhoto(ApiAddReparation apiAddReparation)
        {
            if (!string.IsNullOrWhiteSpace(apiAddReparation.voorPath))
            {
                byte[] voorBytes = null;
                // The path field only gates this block; when GetPhotoById returns a non-blank
                // path, that file's bytes are used and voorPath is not read.
                var existingPath = ImageService.GetPhotoById(apiAddReparation.VoorId);
                if (!string.IsNullOrWhiteSpace(existingPath))
                {
                    // File.ReadAllBytes throws if the returned path does not exist on disk.
                    voorBytes = File.ReadAllBytes(existingPath);
                }
                else
                {
                    var voorStream = await StreamHelper.GetBytesFromPath(apiAddReparation.voorPath);
                    voorBytes = StreamHelper.ReadFully(voorStream);
                    voorStream.Dispose();
                }
                apiAddReparation.voor = voorBytes;
            }

            if (!string.IsNullOrWhiteSpace(apiAddReparation.naPath))
            {
                byte[] naBytes = null;
                var existingPath = ImageService.GetPhotoById(apiAddReparation.AfterId);
                if (!string.IsNullOrWhiteSpace(existingPath))
                {
                    naBytes = File.ReadAllBytes(existingPath);
                }
                else
                {
                    var naStream = await StreamHelper.GetBytesFromPath(apiAddReparation.naPath);
                    naBytes = StreamHelper.ReadFully(naStream);
                    naStream.Dispose();
                }
                apiAddReparation.na = naBytes;
            }

            if (!string.IsNullOrWhiteSpace(apiAddReparation.EditedImagePath))
            {
                byte[] ekaartBytes = null;
                // The edited map is looked up by EditedTekeningId, while its fallback reads
                // EditedImagePath.
                var existingPath = ImageService.GetPhotoById(apiAddReparation.EditedTekeningId);
                if (!string.IsNullOrWhiteSpace(existingPath))
                {
                    ekaartBytes = File.ReadAllBytes(existingPath);
                }
                else
                {
                    var ekaartStream = await StreamHelper.GetBytesFromPath(apiAddReparation.EditedImagePath);
                    ekaartBytes = StreamHelper.ReadFully(ekaartStream);
                    ekaartStream.Dispose();
                }

                apiAddReparation.etek = ekaartBytes;
            }
            return apiAddReparation;
        }
    }
}
