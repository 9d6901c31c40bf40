using SQLite;

namespace JalmeRio.Models
{
    /// <summary>
    /// Unlike Barcode, a logbook is only used for the chosen project. So when you change project, the logbooks are reset.
    /// </summary>
    public class LogBook
    {
        /// <summary>
        /// Logbooks are tied to one user through Username.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int Id { get; set; }
        public string Barcode { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Username { get; set; }
    }
}
