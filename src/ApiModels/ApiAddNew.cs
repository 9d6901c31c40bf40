/*
 * Mutable data holder without logic or validation, carrying integer fields, byte arrays and path
 * strings side by side; unset ints read 0 and unset references read null.
 */
namespace JalmeRio.ApiModels
{
    public class ApiAddNew
    {
        public int tekid { get; set; }
        public int tekx { get; set; }
        public int teky { get; set; }
        public int afw { get; set; }
        public int maat { get; set; }
        public byte[] voor { get; set; }
        public byte[] na { get; set; }
        public int verantwid { get; set; }
        public int projid { get; set; }
        public string code { get; set; }
        public string type { get; set; }
        public byte[] etek { get; set; }
        public string opm { get; set; }
        public string ticket { get; set; }
        public string onderdeel { get; set; }
        public int LocalId { get; set; }
        public string voorPath { get; set; }
        public string naPath { get; set; }
        /// <summary>
        /// These explicit null initializers match the default a string property already gets, so
        /// removing them changes nothing.
        /// </summary>
        public string EditedImagePath { get; set; } = null;
        public string OriginalImagePath { get; set; } = null;
    }
}
