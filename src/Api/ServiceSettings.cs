using System;

namespace JalmeRio.Api
{
    public class ServiceSettings
    {
        /// <summary>
        /// Base for every client; ApiClient appends "/" before use.
        /// </summary>
        public static string ServerAddress { get { return "https://inspection-server.example"; } }

        public static string Version { get { return "1.0"; } }
    }
}
