using SQLite;

namespace JalmeRio.Models
{
    /// <summary>
    /// Unlike ImageModel, this is just to save all images associated with a map. It's then easier to retrieve and refresh images.
    /// </summary>
    public class ProjectImage
    {
        /// <summary>
        /// One row per downloaded image of a project, keyed locally.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Project_Id { get; set; }
        public int Api_Id { get; set; }
        public string Path { get; set; }
        public string Username { get; set; }
    }
}
