namespace GoogleDrive
{
    /// <summary>
    /// IDs of the special folders (recent files, starred, shared with me, trash) whose content the
    /// Api lists by query (Api.GetSpecialFolderContent).
    /// </summary>
    internal static class ExplorerListViewModel
    {
        public const string RECENT_ID = "recent";
        public const string STARRED_ID = "starred";
        public const string SHARED_ID = "shared";
        public const string TRASH_ID = "trash";
    }
}
