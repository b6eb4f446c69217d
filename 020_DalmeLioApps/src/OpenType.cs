namespace DalmeLio.Apps
{
    /// <summary>
    /// Why an app is asked to open a file; factories use it to decline kinds of opening they do
    /// not serve (a download, a share, a transfer).
    /// </summary>
    public enum OpenType
    {
        ViewOrEdit,
        View,
        File,
        Download,
        DownloadOpenAfterAll,
        Share,
        Transfer,
        OpenInBrowser,
        Default = ViewOrEdit,
        FileGiven = File
    }
}
