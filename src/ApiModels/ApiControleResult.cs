/*
 * Carries one record as flat, public, settable properties. Text values stay strings, including
 * datum and tijd, which are not parsed into date or time types. Numeric values are plain int.
 */
namespace JalmeRio.ApiModels
{
    public class ApiControleResult
    {
        public string project { get; set; }
        public string verantw { get; set; }
        public string code { get; set; }
        public int tekid { get; set; }
        public int tekx { get; set; }
        public int teky { get; set; }
        public string datum { get; set; }
        public string tijd { get; set; }
        public int afw { get; set; }
        public int maat { get; set; }
        public int voorid { get; set; }
        public int naid { get; set; }
        public int etekid { get; set; }
        public string onderdeel { get; set; }
        public string opmerking { get; set; }
        /// <summary>
        /// afgemeld is an int rather than a bool, so it can hold any integer value.
        /// </summary>
        public int afgemeld { get; set; }
        public string invoerdoor { get; set; }
        public int nr { get; set; }

    }
}
