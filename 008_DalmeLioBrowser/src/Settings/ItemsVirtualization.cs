namespace DalmeLio.Browser.Settings
{
    /// <summary>
    /// Whether the item list virtualizes its rows: always, never, or (Auto) once a folder holds
    /// more items than SettingsBrowser.VirtualizationThreshold.
    /// </summary>
    public enum ItemsVirtualization
    {
        Auto,
        Always,
        Never
    }
}
