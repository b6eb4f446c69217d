using System;

namespace DalmeLio.Browser.Browser
{
    /// <summary>
    /// What a browser used as a picker lets the user choose. None (Normal, Default) is the main
    /// browser. Files and Directories say which kinds may be selected, ShowFiles lists files at
    /// all; several items may be selected unless DisableMultiSelect (SingleItem) is set, so the
    /// Multi* names add nothing.
    /// </summary>
    [Flags]
    public enum ItemSelectionMode
    {
        None = 0,
        Normal = None,
        Multi = None,
        Multiple = None,
        MultiSelect = None,
        MultiChecked = None,

        Files = 1,
        Directories = 2,
        ShowFiles = 4,
        DisableMultiSelect = 8,
        DisableVideos = 16,
        Create = 32,
        Dummy = 64,

        File = Files | ShowFiles,
        Directory = Directories,
        Folder = Directories,
        SingleItem = DisableMultiSelect,
        EntireSource = Files | Directories | ShowFiles,
        MultipleUpload = EntireSource,
        Default = EntireSource
    }
}
