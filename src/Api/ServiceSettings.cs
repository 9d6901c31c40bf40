using System;

namespace JalmeRio.Api
{
    public class ServiceSettings
    {
        /// <summary>
        /// Base for every client; ApiClient appends "/" before use. JALMERIO_SERVER, when set,
        /// points it at another server.
        /// </summary>
        public static string ServerAddress { get { return System.Environment.GetEnvironmentVariable("JALMERIO_SERVER") ?? "https://inspection-server.example"; } }

        public static string Version { get { return "1.0"; } }
    }
}
