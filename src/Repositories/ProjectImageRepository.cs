/*
 * Keeps one ProjectImage row per API id. Add looks the Api_Id up first, then updates when a row
 * exists and inserts otherwise.
 */
using System.Linq;
using JalmeRio.Models;

namespace JalmeRio.Repositories
{
    public class ProjectImageRepository
    {
        public static void Add(ProjectImage projectImage)
        {
            if (!Exists(projectImage.Api_Id))
            {
                App.Database.Connection.Insert(projectImage);
            } else
            {
                // Update locates the row through the object's own key, not through the Api_Id
                // checked above.
                App.Database.Connection.Update(projectImage);
            }
        }

        public static bool Exists(int id)
        {
            if(GetWithApiId(id) != null)
            {
                return true;
            }
            return false;
        }

        public static ProjectImage GetWithApiId(int apiId)
        {
            // Returns the first matching row, or null.
            return App.Database.Connection.Query<ProjectImage>("SELECT * FROM ProjectImage WHERE Api_Id = ?", apiId).FirstOrDefault();
        }

        public static void DeleteAll()
        {
            App.Database.Connection.DeleteAll<ProjectImage>();
        }
    }
}
