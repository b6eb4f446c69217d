using MediatR;
using DalmeLio.Models.FolderNotification;

namespace DalmeLio.Requests.Notifications.FolderNotification
{
    /// <summary>
    /// Pushed after a folder watch was saved with changes (settings, status or run history).
    /// </summary>
    public class FolderNotificationUpdated : INotification
    {
        public FolderNotificationItem Item { get; set; }
    }
}
