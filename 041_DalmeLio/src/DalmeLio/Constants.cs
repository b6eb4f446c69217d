using DalmeLio.Core.Base;

namespace DalmeLio
{
    /// <summary>
    /// Where and how LicensingService talks to the licence server. The callers pass ServerUsername()
    /// and ServerPassword() as RalroRel.HttpClient's method and content-type arguments.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The licence server's base URL: the ServiceEndpoints.BaseUrl setting (set at start-up by
        /// Program.Main), without a trailing slash.
        /// </summary>
        public static string ServerUrl()
        {
            return (ServiceEndpoints.BaseUrl ?? string.Empty).TrimEnd('/');
        }

        /// <summary>
        /// The HTTP method of every licence request (each one posts a JSON body).
        /// </summary>
        public static string ServerUsername()
        {
            return "POST";
        }

        /// <summary>
        /// The content type of the licence requests' JSON bodies.
        /// </summary>
        public static string ServerPassword()
        {
            return "application/json";
        }
    }
}
