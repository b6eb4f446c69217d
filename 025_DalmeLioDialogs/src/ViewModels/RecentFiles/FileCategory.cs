namespace DalmeLio.Dialogs.ViewModels.RecentFiles
{
    /// <summary>
    /// File type filter of the recent files list and the advanced search; All filters nothing.
    /// </summary>
    public enum FileCategory
    {
        All,
        Images,
        Docs,
        PDF,
        Videos,
        Audio
    }
}
