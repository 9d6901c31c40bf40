using SQLite;

namespace JalmeRio.Models
{
    /// <summary>
    /// This model saves an image. It could either be a photo for a sparing, or a map.
    /// </summary>
    public class ImageModel
    {
        /// <summary>
        /// As in the other models, the key attributes apply to Id despite the summary between them.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        /// <summary>
        /// This is the local Id for the image. This Id can be used to find this model again.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// This is the Id of the floor this image belongs to. This Id can be used to find the floor again. If the image is a sparing, then this will be 0.
        /// </summary>
        public int Floor_Id { get; set; }
        /// <summary>
        /// The id that corresponds to the id of the image in the central database.
        /// </summary>
        public int Api_Id { get; set; }
        /// <summary>
        /// The name of the image.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Description is copied along with the image but nothing shown here reads it.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// The local path of the image.
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// The username of the user that downloaded this image, to make sure they don't get confued between accounts.
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// The ratio of the dimensions of the image. The global mobile service uses this to calculate where a point should be on this particular map.
        /// </summary>
        public float Scale { get; set; }
    }
}
