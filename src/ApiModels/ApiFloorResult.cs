/*
 * Holds a Naam with an Images list, which starts as null rather than empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace JalmeRio.ApiModels
{
    public class ApiFloorResult
    {
        public string Naam { get; set; }
        public List<ApiImageResult> Images { get; set; } = null;
    }
}
