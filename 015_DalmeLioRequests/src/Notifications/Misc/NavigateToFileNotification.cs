using MediatR;
using DalmeLio.Core.Models;

namespace DalmeLio.Requests.Notifications.Misc
{
    /// <summary>
    /// Asks the main window to show File in its folder.
    /// </summary>
    public class NavigateToFileNotification : INotification
    {
        public NavigateToFileNotification()
        {
        }

        public NavigateToFileNotification(FileEntryBase file)
        {
            File = file;
        }

        public FileEntryBase File { get; set; }
    }
}
