namespace OneDrive.HttpAgent
{
    /// <summary>
    /// Paths, headers and texts of the Graph drive API that the connection manager and the
    /// transfer API build their requests from. URLs are BaseUri + one of the paths, e.g.
    /// "{BaseUri}/drive/items/{folderId}:/{name}:/content" for a simple upload into a folder.
    /// </summary>
    internal static class ApiStrings
    {
        /// <summary>ID of the drive's top entry, which the Graph API also accepts for the root item.</summary>
        public const string RootId = "root";

        /// <summary>Localization key of the name shown for the drive's top entry.</summary>
        public const string RootNameKey = "OneDrive";

        /// <summary>
        /// Start of the root folder's ID ("/drives/{driveId}/root", see Api.GetRootDirectoryId).
        /// </summary>
        public const string RootIdPrefix = "/drives/";

        public const string ItemsPath = "/drive/items/";

        /// <summary>The root folder addressed by path: "/drive/root:/{name}".</summary>
        public const string RootPath = "/drive/root:/";

        /// <summary>Ends the item ID and starts a path relative to it: "{id}:/{name}".</summary>
        public const string NameSeparator = ":/";

        public const string CreateUploadSessionSuffix = ":/createUploadSession";

        public const string CreateUploadSessionMethod = "POST";

        public const string UploadStatusMethod = "GET";

        public const string UploadContentSuffix = ":/content";

        public const string DownloadSuffix = "/content";

        public const string ContentRangeHeader = "Content-Range";

        /// <summary>Inclusive byte range of a chunk and the file's total size: first, last, total.</summary>
        public const string ContentRangeFormat = "bytes {0}-{1}/{2}";

        public const string ContentTypeHeader = "Content-Type";

        public const string UploadFailedMessage = "The chunk upload failed with status ";
    }
}
