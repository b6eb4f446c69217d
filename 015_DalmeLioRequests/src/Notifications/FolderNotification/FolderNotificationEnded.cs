using MediatR;
using DalmeLio.Models.FolderNotification;

namespace DalmeLio.Requests.Notifications.FolderNotification
{
    /// <summary>
    /// Pushed when a run of a folder watch has ended and its final state was saved.
    /// </summary>
    public class FolderNotificationEnded : INotification
    {
        public FolderNotificationItem FolderNotification { get; set; }

        public FolderNotificationRun FolderNotificationRun { get; set; }
    }
}
