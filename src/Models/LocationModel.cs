using SQLite;

namespace JalmeRio.Models
{
    /// <summary>
    /// LocationModel saves a location. The floors of a location are used to categorize all images on different levels.
    /// </summary>
    public class LocationModel
    {
        /// <summary>
        /// The local id differs from Api_Id; floors are looked up by the server location id passed
        /// during sync.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        /// <summary>
        /// The local id of the location.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// The id that corresponds to the id of the location in the central database.
        /// </summary>
        public int Api_Id { get; set; }
        /// <summary>
        /// The name of this location, used for the picker in the control point creation page.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The username of the user that downloaded this location, to make sure they don't get confused between accounts.
        /// </summary>
        public string Username { get; set; }
    }
}
