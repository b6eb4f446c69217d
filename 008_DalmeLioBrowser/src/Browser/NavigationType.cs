namespace DalmeLio.Browser.Browser
{
    /// <summary>
    /// Why a folder is opened. NavigationHistoryCollection.Update adds a history entry for Normal
    /// (opening a folder, NewFolder, or search results, Search, are the same value), moves back or
    /// forward for Backward/Forward and leaves the history as it is for Refresh.
    /// </summary>
    public enum NavigationType
    {
        Normal,
        NewFolder = Normal,
        Search = Normal,
        Backward,
        Forward,
        Refresh
    }
}
