using System.Collections.Generic;
using MediatR;
using DalmeLio.Models.FolderNotification;

namespace DalmeLio.Requests.Notifications.FolderNotification
{
    /// <summary>
    /// Pushed at start-up with every folder watch whose missed runs the user should be told about.
    /// </summary>
    public class MissedFolderNotificationRunsFound : INotification
    {
        public List<FolderNotificationItem> FolderNotifications { get; set; }
    }
}
