/*
 * Stores the people responsible for a project, as received from the API, in ResponsibleModel rows
 * keyed to the given project id and the current user. It lists them per project. Removal is only
 * possible for the whole table at once.
 */
using System.Collections.Generic;
using System.Linq;
using JalmeRio.Api;
using JalmeRio.ApiModels;
using JalmeRio.Models;

namespace JalmeRio.Repositories
{
    public class ResponsibleRepository
    {
        public static void AddResponsible(ApiResponsibleResult responsible, int projectId)
        {
            var r = new ResponsibleModel()
            {
                Naam = responsible.Naam,
                Project_Id = projectId,
                Username = ApiClient.Username,
                Api_Id = responsible.Id
            };

            // Nothing is checked first, so repeated calls for the same person add duplicate rows.
            App.Database.Connection.Insert(r);
        }

        public static void DeleteAll()
        {
            App.Database.Connection.DeleteAll<ResponsibleModel>();
        }

        public static List<ResponsibleModel> GetAllWithProject(int projectId)
        {
            // Matches the projectId value that was passed to AddResponsible, and gives an empty
            // list when none is stored.
            return App.Database.Connection.Query<ResponsibleModel>("SELECT * FROM ResponsibleModel WHERE Project_Id = ?", projectId).ToList();
        }
    }
}
