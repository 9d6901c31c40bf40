/*
 * Holds Id, X and Y as nullable ints, so each can be absent.
 */
namespace JalmeRio.ApiModels
{
    public class ApiMapResult
    {
        public int? Id { get; set; }
        public int? X { get; set; }
        public int? Y { get; set; }
    }
}
