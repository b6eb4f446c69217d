using System;

namespace OpenDrive
{
    /// <summary>
    /// Where the OpenDrive API lives; the Api's request paths ("/folder/itemslist.json/...")
    /// follow it. ApiUrl is a setting: a run points it elsewhere (e.g. a local replacement server on
    /// 127.0.0.1) with the environment variable DALMELIO_OPENDRIVE_URL, a test by setting it.
    /// </summary>
    public static class Constants
    {
        public static string ApiUrl { get; set; } =
            Environment.GetEnvironmentVariable("DALMELIO_OPENDRIVE_URL")?.TrimEnd('/') ?? "https://dev.opendrive.com/api/v1";
    }
}
