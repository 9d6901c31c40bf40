using System.Threading.Tasks;

namespace JalmeRio.Helpers
{
    public class CachedImageHelper
    {
        /// <summary>
        /// This method is used to create the cachedimages for the previous create point photo's images, so that those images can be used again with "NoBarcodeAndExistingPoint".
        /// </summary>
        /// <param name="tekid"></param>
        /// <returns></returns>
        public static async Task<string> GetCachedImage(string tekid)
        {
            // The short delay happens before every lookup; GetFolderAsync fails if the Cache
            // folder does not exist yet.
            await Task.Delay(100);
            var folder = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync("Cache");
            // The path is built from tekid as Cache/<tekid>.jpg, for example "12" gives
            // ".../Cache/12.jpg"; the file may not exist.
            return folder.Path + "/" + tekid + ".jpg";
        }
    }
}
