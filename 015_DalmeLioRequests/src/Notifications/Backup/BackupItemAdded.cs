using MediatR;
using DalmeLio.Models.Backup;

namespace DalmeLio.Requests.Notifications.Backup
{
    /// <summary>
    /// Pushed after a new backup was stored.
    /// </summary>
    public class BackupItemAdded : INotification
    {
        public BackupItem Item { get; set; }
    }
}
