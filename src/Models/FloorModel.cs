using SQLite;

namespace JalmeRio.Models
{
    /// <summary>
    /// FloorModel saves a floor, which is used to categorize all images on different levels.
    /// </summary>
    public class FloorModel
    {
        /// <summary>
        /// The attribute sits above the summary, so the key and autoincrement apply to Id; the id
        /// counts up locally and is not the server id.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        /// <summary>
        /// Local Id of the floor.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// The Location this floor belongs to.
        /// </summary>
        public int Location_Id { get; set; }
        /// <summary>
        /// The name of this floor.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The username of the user that downloaded this floor, to make sure they don't get confused between accounts.
        /// </summary>
        public string Username { get; set; }
    }
}
