using SQLite;

namespace JalmeRio.Models
{
    /// <summary>
    /// This model saves a responsible. A responsible belongs to a project.
    /// </summary>
    public class ResponsibleModel
    {
        /// <summary>
        /// Responsibles are deleted and re-added together with projects on every project sync, so
        /// Id does not stay stable across syncs.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        /// <summary>
        /// This is the local Id. This Id can be used to find this responsible again.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// The id that corresponds to the id of the responsible in the central database.
        /// </summary>
        public int Api_Id { get; set; }
        /// <summary>
        /// The name of this responsible.
        /// </summary>
        public string Naam { get; set; }
        /// <summary>
        /// The corresponding project_id of this responsible.
        /// </summary>
        public int Project_Id { get; set; }
        /// <summary>
        /// The username of the user that downloaded this responsible, to make sure they don't get confused between accounts.
        /// </summary>
        public string Username { get; set; }
    }
}
