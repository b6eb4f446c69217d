using MediatR;
using DalmeLio.Models.FolderNotification;

namespace DalmeLio.Requests.Notifications.FolderNotification
{
    /// <summary>
    /// Pushed after a new folder watch was stored.
    /// </summary>
    public class FolderNotificationAdded : INotification
    {
        public FolderNotificationItem Item { get; set; }
    }
}
