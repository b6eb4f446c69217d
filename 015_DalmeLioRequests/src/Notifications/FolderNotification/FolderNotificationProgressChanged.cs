using MediatR;

namespace DalmeLio.Requests.Notifications.FolderNotification
{
    /// <summary>
    /// Pushed while a folder watch runs; Progress is the text to show next to it (empty when it ends).
    /// </summary>
    public class FolderNotificationProgressChanged : INotification
    {
        public string FolderNotificationId { get; set; }

        public string Progress { get; set; }
    }
}
