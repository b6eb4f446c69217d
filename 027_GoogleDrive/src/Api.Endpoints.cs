namespace GoogleDrive
{
    public partial class Api
    {
        /// <summary>Sign-in page; the query parameters follow directly.</summary>
        private static string AUTH_URL => Endpoints.AuthUrl + "?";

        private static string TOKEN_URL => Endpoints.TokenUrl;

        /// <summary>Drive API v3 base, ending in "/" ("files", "about", ... follow).</summary>
        private static string API_URL => Endpoints.ApiUrl;

        /// <summary>Path on the program's HTTP server where the add-account wizard takes the redirect.</summary>
        private const string TOKEN_ENDPOINT = "/AddAccount/save";

        private const string SCOPE_DRIVE = "https://www.googleapis.com/auth/drive";
        private const string SCOPE_METADATA = "https://www.googleapis.com/auth/drive.metadata";
    }
}
