using MediatR;
using DalmeLio.Models.Backup;

namespace DalmeLio.Requests.Notifications.Backup
{
    /// <summary>
    /// Pushed when a run of a backup has ended and its final state was saved.
    /// </summary>
    public class BackupEnded : INotification
    {
        public BackupItem Backup { get; set; }

        public BackupRun BackupRun { get; set; }
    }
}
