using MediatR;
using DalmeLio.Models.RecentFiles;

namespace DalmeLio.Requests.Notifications.RecentFiles
{
    /// <summary>
    /// Pushed after a recent-file entry changed (opened again, or its file was saved under a new
    /// version).
    /// </summary>
    public class RecentFileUpdated : INotification
    {
        public RecentFileItem Item { get; set; }
    }
}
