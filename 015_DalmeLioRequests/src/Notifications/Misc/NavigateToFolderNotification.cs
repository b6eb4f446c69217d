using MediatR;
using DalmeLio.Core.Models;

namespace DalmeLio.Requests.Notifications.Misc
{
    /// <summary>
    /// Asks the main window to open Folder.
    /// </summary>
    public class NavigateToFolderNotification : INotification
    {
        public NavigateToFolderNotification()
        {
        }

        public NavigateToFolderNotification(FileEntryBase folder)
        {
            Folder = folder;
        }

        public FileEntryBase Folder { get; set; }
    }
}
