namespace DalmeLio.Dialogs.ViewModels
{
    /// <summary>
    /// Section of a command palette result; the declaration order is the order the sections are
    /// listed in.
    /// </summary>
    public enum PaletteGroup
    {
        Recent,
        Storages,
        Favorites,
        Actions
    }
}
