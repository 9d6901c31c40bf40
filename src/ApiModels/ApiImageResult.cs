/*
 * Holds an image entry: an integer Id plus Naam and Omschrijving text.
 */
namespace JalmeRio.ApiModels
{
    public class ApiImageResult
    {
        public int Id { get; set; }
        public string Naam { get; set; }
        public string Omschrijving { get; set; }
    }
}
