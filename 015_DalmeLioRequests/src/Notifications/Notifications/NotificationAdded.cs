using MediatR;
using DalmeLio.Models.Notifications;

namespace DalmeLio.Requests.Notifications.Notifications
{
    /// <summary>
    /// Pushed when a new bell notification was raised.
    /// </summary>
    public class NotificationAdded : INotification
    {
        public UserNotification Notification { get; set; }
    }
}
