/*
 * Fills an ApiAddNew's before, after and edited-map byte fields from the files its three path
 * fields name, each read from the local Cache folder by file name. Blank paths are skipped and
 * their byte fields kept.
 */
using JalmeRio.ApiModels;
using JalmeRio.Services;
using System.Threading.Tasks;

namespace JalmeRio.Helpers
{
    public class ApiAddNewHelper
    {
        public static async Task<ApiAddNew> CreateBytesFromPhoto(ApiAddNew apiAddNew)
        {
            if (!string.IsNullOrWhiteSpace(apiAddNew.voorPath))
            {
                var voorStream = await StreamHelper.GetBytesFromPath(apiAddNew.voorPath);
                var voorBytes = StreamHelper.ReadFully(voorStream);
                apiAddNew.voor = voorBytes;
                voorStream.Dispose();
            }

            if (!string.IsNullOrWhiteSpace(apiAddNew.naPath))
            {
                var naStream = await StreamHelper.GetBytesFromPath(apiAddNew.naPath);
                var naBytes = StreamHelper.ReadFully(naStream);
                apiAddNew.na = naBytes;
                naStream.Dispose();
            }

            // Unlike the two photos, the edited map bytes land in etek and are read from
            // EditedImagePath.
            if (!string.IsNullOrWhiteSpace(apiAddNew.EditedImagePath))
            {
                var ekaartStream = await StreamHelper.GetBytesFromPath(apiAddNew.EditedImagePath);
                var ekaartBytes = StreamHelper.ReadFully(ekaartStream);
                apiAddNew.etek = ekaartBytes;
                ekaartStream.Dispose();
            }

            // The instance passed in is returned, changed in place.
            return apiAddNew;
        }
    }
}
