namespace JalmeRio.Models
{
    /// <summary>
    /// Used for the sending list to show more detailed information.
    /// </summary>
    public class Report
    {
        //gebruikt om te kijken naar tekening of met barcode etc
        public string Date { get; set; } //(datum + tijd)
        /// <summary>
        /// Section holds display text, such as the name from SendListHelper, not the Section enum.
        /// </summary>
        public string Section { get; set; }
        /// <summary>
        /// SendReport casts Model to Global, so any other type here throws an invalid cast.
        /// </summary>
        public object Model { get; set; }
        /// <summary>
        /// Copied from Global.SyncState for the sending list.
        /// </summary>
        public string SyncState { get; set; }
    }
}
