using System;

namespace Koofr
{
    /// <summary>
    /// Where the Koofr API lives. API_URL is a setting: a run points it elsewhere (e.g. a local
    /// replacement server on 127.0.0.1) with the environment variable DALMELIO_KOOFR_URL, a test
    /// by setting it.
    /// </summary>
    public static class Constants
    {
        /// <summary>Server base without a trailing slash; "/api/v2/..." and "/content/api/v2/..." follow it.</summary>
        public static string API_URL { get; set; } =
            Environment.GetEnvironmentVariable("DALMELIO_KOOFR_URL")?.TrimEnd('/') ?? "https://app.koofr.net";
    }
}
