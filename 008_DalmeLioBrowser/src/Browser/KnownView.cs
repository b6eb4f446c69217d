namespace DalmeLio.Browser.Browser
{
    /// <summary>
    /// How a browser pane lays out its items; stored as the default view in SettingsBrowser. The
    /// second group are the names other settings pages and menus use for the same layouts: the
    /// folder (normal), small and group views are the icons, the table and list views the details,
    /// the large and album views the preview.
    /// </summary>
    public enum KnownView
    {
        Details,
        Tiles,
        Icons,
        Preview,

        NormalView = Icons,
        Small = Icons,
        TableView = Details,
        ListView = Details,
        PreviewView = Preview,
        AlbumView = Preview,
        Large = Preview
    }
}
