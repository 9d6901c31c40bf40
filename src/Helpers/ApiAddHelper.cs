/*
 * Loads the before and after photos named by an ApiAdd's path fields into its byte fields. A blank
 * path leaves that byte field untouched, and the same instance is returned.
 */
using JalmeRio.ApiModels;
using System.Threading.Tasks;

namespace JalmeRio.Helpers
{
    public class ApiAddHelper
    {
        public static async Task<ApiAdd> CreateBytesFromPhoto(ApiAdd apiAdd)
        {
            if (!string.IsNullOrWhiteSpace(apiAdd.voorPath))
            {
                // Only the file name after the last '/' is used, looked up in the local Cache
                // folder.
                var voorStream = await StreamHelper.GetBytesFromPath(apiAdd.voorPath);
                var voorBytes = StreamHelper.ReadFully(voorStream);
                apiAdd.voor = voorBytes;
                voorStream.Dispose();
            }

            if (!string.IsNullOrWhiteSpace(apiAdd.naPath))
            {
                var naStream = await StreamHelper.GetBytesFromPath(apiAdd.naPath);
                var naBytes = StreamHelper.ReadFully(naStream);
                apiAdd.na = naBytes;
                naStream.Dispose();
            }
            return apiAdd;
        }
    }
}
