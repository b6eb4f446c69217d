using System;

namespace Box
{
    /// <summary>
    /// Addresses, app identity and request pieces of the Box API. The four URLs are settings: a run
    /// points them all at one server (e.g. a local replacement on 127.0.0.1) with the environment
    /// variable DALMELIO_BOX_URL (its /oauth2/authorize, /oauth2/token and /2.0), a test by setting
    /// the properties.
    /// </summary>
    public static class Constants
    {
        private static readonly string Override = Environment.GetEnvironmentVariable("DALMELIO_BOX_URL")?.TrimEnd('/');

        public static string AuthorizationEndpointUrl { get; set; } =
            Override != null ? Override + "/oauth2/authorize" : "https://account.box.com/api/oauth2/authorize";

        public static string TokenEndpointUrl { get; set; } =
            Override != null ? Override + "/oauth2/token" : "https://api.box.com/oauth2/token";

        /// <summary>Base of the content API, without a trailing slash.</summary>
        public static string BaseDataApiUrl { get; set; } =
            Override != null ? Override + "/2.0" : "https://api.box.com/2.0";

        /// <summary>Base of the upload API (POST {UploadApiUrl}/files/content).</summary>
        public static string UploadApiUrl { get; set; } =
            Override != null ? Override + "/2.0" : "https://upload.box.com/api/2.0";

        /// <summary>The app's client ID and secret; none is shipped with the source.</summary>
        public const string AppKey = "YOUR_CLIENT_ID";
        public const string AppSecret = "YOUR_CLIENT_SECRET";

        /// <summary>Path on the program's HTTP server where the add-account wizard takes the redirect.</summary>
        public const string OAuthCodeCallbackEndpoint = "/AddAccount/save";

        public const string XWwwFormUrlEncoded = "application/x-www-form-urlencoded";
        public const string XContentTypeHeader = "application/json";

        public const string FoldersEndpoint = "/folders";
        public const string FilesEndpoint = "/files";
        public const string CopyEndpoint = "/copy";
        public const string UserMeEndpoint = "/users/me";
        public const string SearchEndpoint = "/search";
        public const string SearchQueryParameter = "?query=";

        /// <summary>The root folder's ID ("All Files").</summary>
        public const string RootFolderId = "0";

        /// <summary>Fields asked for in listings.</summary>
        public const string ItemFields = "type,id,name,size,modified_at,created_at,parent";
    }
}
