namespace JalmeRio.Interfaces
{
    /// <summary>
    /// The platform's HTTP client, which ApiClient then sets up.
    /// </summary>
    public interface ICallaTraHTTPClient
    {
        System.Net.Http.HttpClient HttpClient();
    }
}
