/*
 * Holds an Id, a Naam and a Verdiepingen list of ApiFloorResult entries, which is null until
 * assigned.
 */
using System.Collections.Generic;

namespace JalmeRio.ApiModels
{
    public class ApiLocationResult
    {
        public int Id { get; set; }
        public string Naam { get; set; }
        public List<ApiFloorResult> Verdiepingen { get; set; } = null;
    }
}
