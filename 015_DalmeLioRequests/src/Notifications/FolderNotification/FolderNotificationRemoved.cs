using MediatR;

namespace DalmeLio.Requests.Notifications.FolderNotification
{
    /// <summary>
    /// Pushed after the folder watch with this id was deleted.
    /// </summary>
    public class FolderNotificationRemoved : INotification
    {
        public string Id { get; set; }
    }
}
