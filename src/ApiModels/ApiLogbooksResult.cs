/*
 * Pairs a string Code with a Naam and has no numeric Id.
 */
namespace JalmeRio.ApiModels
{
    public class ApiLogbooksResult
    {
        public string Code { get; set; }
        public string Naam { get; set; }
    }
}
