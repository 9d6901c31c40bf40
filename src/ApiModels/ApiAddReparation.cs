/*
 * Mutable data holder without logic or validation that has every property of ApiAddNew plus the
 * ints VoorId, AfterId, EditedTekeningId, EtekId and nr; it does not inherit from ApiAddNew, so
 * values move between the two types only by copying each property.
 */
namespace JalmeRio.ApiModels
{
    public class ApiAddReparation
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
        public int VoorId { get; set; }
        public int AfterId { get; set; }
        public int EditedTekeningId { get; set; }
        public string code { get; set; }
        public string type { get; set; }
        public byte[] etek { get; set; }
        public string opm { get; set; }
        public string onderdeel { get; set; }
        public string ticket { get; set; }
        public int nr { get; set; }
        public int LocalId { get; set; }
        public int EtekId { get; set; }
        public string voorPath { get; set; }
        public string naPath { get; set; }
        /// <summary>
        /// Unlike in ApiAddNew these two paths have no initializer, which makes no difference
        /// because string properties default to null.
        /// </summary>
        public string EditedImagePath { get; set; }
        public string OriginalImagePath { get; set; }
    }
}
