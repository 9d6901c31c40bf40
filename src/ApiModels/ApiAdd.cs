/*
 * Mutable data holder without logic or validation; unset strings, byte arrays and Section stay
 * null, and unset ints stay 0.
 */
using JalmeRio.Models;

namespace JalmeRio.ApiModels
{
    public class ApiAdd
    {
        public string code { get; set; }
        public string type { get; set; }
        public int afw { get; set; }
        public int maat { get; set; }
        public byte[] voor { get; set; }
        public byte[] na { get; set; }
        public string opm { get; set; }

        public string ticket { get; set; }

        public int LocalId { get; set; }
        public string voorPath { get; set; }
        public string naPath { get; set; }
        public string LogbookName { get; set; }
        /// <summary>
        /// This is the only member whose type comes from JalmeRio.Models, which is why that using
        /// directive is there.
        /// </summary>
        public Section Section { get; set; }
    }
}
