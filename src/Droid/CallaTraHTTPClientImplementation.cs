using System.Net.Http;
using JalmeRio.Interfaces;

namespace JalmeRio.Droid
{
    /// <summary>
    /// The platform's HTTP client; ApiClient sets its address and headers.
    /// </summary>
    public class CallaTraHTTPClientImplementation : ICallaTraHTTPClient
    {
        public System.Net.Http.HttpClient HttpClient()
        {
            return new System.Net.Http.HttpClient(new HttpClientHandler());
        }
    }
}
