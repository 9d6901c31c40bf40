/*
 * Holds an integer Id and a Naam; ApiProjectResult.Verantw holds a list of these.
 */
namespace JalmeRio.ApiModels
{
    public class ApiResponsibleResult
    {
        public int Id { get; set; }
        public string Naam { get; set; }
    }
}
