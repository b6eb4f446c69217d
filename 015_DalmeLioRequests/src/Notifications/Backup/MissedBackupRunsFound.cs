using System.Collections.Generic;
using MediatR;
using DalmeLio.Models.Backup;

namespace DalmeLio.Requests.Notifications.Backup
{
    /// <summary>
    /// Pushed at start-up with every backup whose missed runs the user should be told about.
    /// </summary>
    public class MissedBackupRunsFound : INotification
    {
        public List<BackupItem> Backups { get; set; }
    }
}
