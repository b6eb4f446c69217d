using System;

namespace GoogleDrive
{
    /// <summary>
    /// Where the Google Drive API and its sign-in live. They are settings: a run points them all at
    /// one server (e.g. a local replacement on 127.0.0.1) with the environment variable
    /// DALMELIO_GOOGLEDRIVE_URL (its /o/oauth2/v2/auth, /token, /drive/v3/ and /upload/drive/v3/files),
    /// a test by setting the properties.
    /// </summary>
    public static class Endpoints
    {
        private static readonly string Override = Environment.GetEnvironmentVariable("DALMELIO_GOOGLEDRIVE_URL")?.TrimEnd('/');

        public static string AuthUrl { get; set; } =
            Override != null ? Override + "/o/oauth2/v2/auth" : "https://accounts.google.com/o/oauth2/v2/auth";

        public static string TokenUrl { get; set; } =
            Override != null ? Override + "/token" : "https://oauth2.googleapis.com/token";

        /// <summary>Drive API v3 base, ending in "/".</summary>
        public static string ApiUrl { get; set; } =
            Override != null ? Override + "/drive/v3/" : "https://www.googleapis.com/drive/v3/";

        /// <summary>Upload endpoint of files (the uploadType parameter follows).</summary>
        public static string UploadUrl { get; set; } =
            Override != null ? Override + "/upload/drive/v3/files" : "https://www.googleapis.com/upload/drive/v3/files";
    }
}
