using MediatR;
using DalmeLio.Models.Backup;

namespace DalmeLio.Requests.Notifications
{
    /// <summary>
    /// Asks for this backup to be deleted (for example when the plan no longer allows backups).
    /// </summary>
    public class BackupRemovedNotification : INotification
    {
        public BackupItem Item { get; set; }
    }
}
