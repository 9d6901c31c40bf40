/*
 * Copies projects from the API into ProjectModel rows that carry the current username and the
 * ticket requirement flag. Get looks a project up by Api_Id and returns null if it is absent.
 * GetAll returns every stored row without filtering by user.
 */
using System.Collections.Generic;
using System.Linq;
using JalmeRio.ApiModels;
using JalmeRio.Api;
using JalmeRio.Models;

namespace JalmeRio.Repositories
{
    public class ProjectRepository
    {
        public static void AddProject(ApiProjectResult project)
        {
            var p = new ProjectModel()
            {
                Naam = project.Naam,
                Username = ApiClient.Username,
                Api_Id = project.Id,
                TicketReq = project.TicketReq
            };

            // There is no existence check, so adding the same API project twice stores two rows,
            // and Get then returns only the first.
            App.Database.Connection.Insert(p);
        }

        public static void DeleteAll()
        {
            App.Database.Connection.DeleteAll<ProjectModel>();
        }

        public static List<ProjectModel> GetAll()
        {
            return App.Database.Connection.Query<ProjectModel>("SELECT * FROM ProjectModel").ToList();
        }

        public static ProjectModel Get(int id)
        {
            return App.Database.Connection.Query<ProjectModel>("SELECT * FROM ProjectModel WHERE Api_Id = ?", id).FirstOrDefault();
        }
    }
}
