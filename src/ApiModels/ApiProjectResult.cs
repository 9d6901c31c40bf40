/*
 * Holds a project's Id, Naam, a TicketReq flag and a Verantw list of ApiResponsibleResult entries.
 * The list has no initializer, so it is null until set.
 */
using System.Collections.Generic;

namespace JalmeRio.ApiModels
{
    public class ApiProjectResult
    {
        public int Id { get; set; }
        public string Naam { get; set; }
        public bool TicketReq { get; set; }
        public List<ApiResponsibleResult> Verantw { get; set; }
    }
}
