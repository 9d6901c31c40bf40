/*
 * Holds an AuthenticationToken, an Expires value kept as a string, and a Restriction flag.
 */
namespace JalmeRio.ApiModels
{
    public class ApiLoginResult
    {
        public string AuthenticationToken { get; set; }
        public string Expires { get; set; }
        public bool Restriction { get; set; }
    }
}
