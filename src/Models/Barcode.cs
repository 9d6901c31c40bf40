using SQLite;

namespace JalmeRio.Models
{
    /// <summary>
    /// This model is unused since 1.2.2. Instead, a controle_punt gets saved in Global.cs, with InspectionType With Barcode.
    /// </summary>
    public class Barcode
    {
        /// <summary>
        /// Id is the key and increments automatically.
        /// </summary>
        [AutoIncrement, PrimaryKey]

        public int Id { get; set; }
        public string Code { get; set; }
        public int MapId { get; set; }
        public int MapX { get; set; }
        public int MapY { get; set; }
    }
}
