using System.Collections.Generic;
using DalmeLio.Apps;

internal static partial class AppFileOpener
{
    private sealed partial class FileContext
    {
        /// <summary>
        /// The apps that can view or edit the entry (AppsManager, as the Open with dialog lists them).
        /// </summary>
        public List<AppBase> GetApps()
        {
            return AppsManager.Instance.GetAppsToOpenFile(Entry, OpenType.ViewOrEdit);
        }

        /// <summary>
        /// The app the user associated with the entry's type, or null.
        /// </summary>
        public AppBase GetDefaultApp()
        {
            return AppsManager.Instance.GetAssociatedApp(Entry);
        }
    }

    private sealed partial class AppItem
    {
        public string GetTitle()
        {
            return App.DisplayName;
        }

        /// <summary>
        /// Where the app opens the file (its host storage).
        /// </summary>
        public string GetDescription()
        {
            return App.HostStorageName;
        }
    }
}
