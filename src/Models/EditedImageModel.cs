namespace JalmeRio.Models
{
    /// <summary>
    /// This class is only used to save the editing data of the edited image of a controlepoint and it's locations.
    /// </summary>
    public class EditedImageModel
    {
        /// <summary>
        /// Both paths are kept so an edited floor map can be redrawn without losing the original it
        /// was edited from.
        /// </summary>
        public string OriginalImageSavedLocation { get; set; }
        public string EditedImageSavedLocation { get; set; }
    }
}
