using MediatR;
using DalmeLio.Models.Backup;

namespace DalmeLio.Requests.Notifications.Backup
{
    /// <summary>
    /// Pushed after a backup was saved with changes (settings, status or run history).
    /// </summary>
    public class BackupItemUpdated : INotification
    {
        public BackupItem Item { get; set; }
    }
}
