namespace ZipViewer
{
    /// <summary>
    /// The zip viewer's text keys (looked up with Loc.Get); a key is also shown as it is where a
    /// message is built without a lookup.
    /// </summary>
    internal static class Localization
    {
        public const string Unzip = "ZipViewer.Unzip";
        public const string Openedfile = "ZipViewer.OpenedFile";
        public const string Viewingfile = "ZipViewer.ViewingFile";
        public const string ReadingArchiveStructure = "ZipViewer.ReadingArchiveStructure";
        public const string FileSizeIsRequired = "ZipViewer.FileSizeIsRequired";
        public const string ChunkedDownloadOfCentralDirectoryIsNotSupported = "ZipViewer.ChunkedDownloadOfCentralDirectoryIsNotSupported";
        public const string Error = "ZipViewer.Error";
        public const string ErrorHandlingArchive = "ZipViewer.ErrorHandlingArchive";
    }

    /// <summary>
    /// Names of the FlatIcon glyphs the zip viewer's toolbar uses.
    /// </summary>
    internal static class FlatIconType
    {
        public const string OpenDocument = "OpenDocument";
        public const string OpenLocalFileDialog = "OpenLocalFileDialog";
    }

    internal static class Constants
    {
        /// <summary>
        /// The app's icon, a resource of its assembly (as AppBase.GetImage finds it).
        /// </summary>
        public const string IconPath = "pack://application:,,,/ZipViewer;component/Assets/app.png";
    }
}
