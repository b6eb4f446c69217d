using System;

namespace OneDrive
{
    /// <summary>
    /// Where the OneDrive API and its sign-in live. Both are settings: a run points them elsewhere
    /// (e.g. a local replacement server on 127.0.0.1) through the environment variables
    /// DALMELIO_ONEDRIVE_API_URL and DALMELIO_ONEDRIVE_LOGIN_URL, a test by setting the properties.
    /// </summary>
    public static class Endpoints
    {
        /// <summary>Base of the Graph API, without a trailing slash.</summary>
        public static string GraphUrl { get; set; } =
            Environment.GetEnvironmentVariable("DALMELIO_ONEDRIVE_API_URL") ?? "https://graph.microsoft.com/v1.0";

        /// <summary>Base of the sign-in endpoints; the tenant path ("/consumers/oauth2/v2.0") follows it.</summary>
        public static string LoginUrl { get; set; } =
            Environment.GetEnvironmentVariable("DALMELIO_ONEDRIVE_LOGIN_URL") ?? "https://login.microsoftonline.com";
    }
}
