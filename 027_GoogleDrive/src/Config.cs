namespace GoogleDrive
{
    /// <summary>
    /// The app's OAuth identity and the file fields the API is asked for.
    /// </summary>
    internal static class Config
    {
        /// <summary>The app's client ID and secret; none is shipped with the source.</summary>
        public const string CLIENT_ID = "YOUR_CLIENT_ID";
        public const string CLIENT_SECRET = "YOUR_CLIENT_SECRET";

        /// <summary>Fields of a file read into Models.FileObject.</summary>
        public const string PERSISTENT_PROPERTIES =
            "id,name,mimeType,createdTime,modifiedTime,thumbnailLink,parents,quotaBytesUsed,size,shared,trashed,webViewLink";
    }
}
