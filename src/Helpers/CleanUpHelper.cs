using JalmeRio.DB;
using JalmeRio.Repositories;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalmeRio.Helpers
{
    /// <summary>
    /// This class is used to reset the tables or delete a project, such as in a delete account scenario or if there's a mismatch with the db and the api.
    /// </summary>
    public class CleanUpHelper
    {
        /// <summary>
        /// Tables are reset synchronously, but folder deletion runs in the background, so CleanUp
        /// returns before the cache is gone.
        /// </summary>
        public static void CleanUp()
        {
            //delete folder and reset all tables(the ones with photos, places and responsibles can stay)
            LocalDatabase.ResetTables();

            // Errors inside this task are not observed, so a failed folder delete goes unnoticed.
            Task.Run(async () => 
            {
                var folder = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync("Cache");
                await folder.DeleteAsync();
            });
            // Only the stored password is removed, from the secure storage and any plain copy in
            // the properties; other saved properties stay.
            Application.Current.Properties.Remove("Password");
            Xamarin.Essentials.SecureStorage.Remove("Password");
        }
    }
}
