using MediatR;
using DalmeLio.Models.RecentFiles;

namespace DalmeLio.Requests.Notifications.RecentFiles
{
    /// <summary>
    /// Pushed after a file was added to the recent files.
    /// </summary>
    public class RecentFileAdded : INotification
    {
        public RecentFileItem Item { get; set; }
    }
}
