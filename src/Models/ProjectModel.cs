using SQLite;

namespace JalmeRio.Models
{
    /// <summary>
    /// This model saves a project. Some sparingen aren't meant for a particular project, so they're not in this model.
    /// </summary>
    public class ProjectModel
    {
        /// <summary>
        /// The local id is reassigned on every project sync because all projects are deleted and
        /// inserted again.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        /// <summary>
        /// This is the local Id for the project. This Id can be used to find this model again.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// The id that corresponds to the id of the project in the central database.
        /// </summary>
        public int Api_Id { get; set; }
        /// <summary>
        /// The name of the project.
        /// </summary>
        public string Naam { get; set; }
        /// <summary>
        /// The username of the user that downloaded this project, to make sure they don't get confused between accounts.
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// This property makes sure this project needs a ticket number when creating a control point for it.
        /// </summary>
        public bool TicketReq { get; set; }
    }
}
