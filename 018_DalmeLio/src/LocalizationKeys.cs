// Key tables of the main program: nameof(...) of a member gives the localization key (Loc.Get(key)); the
// value of each constant is its own name.

/// <summary>Localization keys grouped by screen.</summary>
public static class Localization
{
    public static class Settings
    {
        public const string AppLock = nameof(AppLock);
        public const string AppLockShortcutCurrent = nameof(AppLockShortcutCurrent);
        public const string AppLockShortcutNone = nameof(AppLockShortcutNone);
        public const string Browser = nameof(Browser);
        public const string ClearCacheCompleted = nameof(ClearCacheCompleted);
    }

    public static class BrowserView
    {
        public const string Folder = nameof(Folder);
        public const string Table = nameof(Table);
        public const string Preview = nameof(Preview);
    }
}

/// <summary>Glyph keys for FlatIcon.Get.</summary>
public static class GlyphName
{
    public const string Key = nameof(Key);
    public const string WindowTable = nameof(WindowTable);
}

/// <summary>Names used by the notes and MCP screens.</summary>
public static class Names
{
    /// <summary>
    /// Key of the MCP client whose config file lies under %APPDATA% (McpClientCatalog.BuildAppDataClient, the desktop
    /// client the connect dialog selects first).
    /// </summary>
    public static readonly string McpClientIdClaudeDesktop = StringTable.Lookup(-1905524851);

    public static class LocNames
    {
        public const string Create = nameof(Create);
        public const string CreateNewCategory = nameof(CreateNewCategory);
        public const string CreateNoteDialogTitle = nameof(CreateNoteDialogTitle);
        public const string DeleteBookmarkDialogTitle = nameof(DeleteBookmarkDialogTitle);
        public const string DialogLastEditedFormat = nameof(DialogLastEditedFormat);
        public const string ErrorEmptyCategory = nameof(ErrorEmptyCategory);
        public const string ErrorEmptyName = nameof(ErrorEmptyName);
        public const string ErrorNameAlreadyExists = nameof(ErrorNameAlreadyExists);
        public const string McpClientCommandHint = nameof(McpClientCommandHint);
        public const string McpClientCommandHintNotFound = nameof(McpClientCommandHintNotFound);
        public const string McpClientConnectButton = nameof(McpClientConnectButton);
        public const string McpClientNotInstalledNote = nameof(McpClientNotInstalledNote);
        public const string McpClientReconnectButton = nameof(McpClientReconnectButton);
        public const string McpConfigPathLabel = nameof(McpConfigPathLabel);
        public const string McpConnectAutoBody = nameof(McpConnectAutoBody);
        public const string McpConnectTitle = nameof(McpConnectTitle);
        public const string McpGetClientLabel = nameof(McpGetClientLabel);
        public const string NoCategory = nameof(NoCategory);
        public const string Rename = nameof(Rename);
        public const string RenameNoteDialogTitle = nameof(RenameNoteDialogTitle);
    }
}
