using MediatR;

namespace DalmeLio.Requests.Notifications.Backup
{
    /// <summary>
    /// Pushed after the backup with this id was deleted.
    /// </summary>
    public class BackupItemRemoved : INotification
    {
        public string Id { get; set; }
    }
}
