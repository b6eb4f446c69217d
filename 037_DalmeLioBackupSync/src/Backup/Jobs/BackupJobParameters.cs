/*
 * Carries the id of the backup that a scheduled backup job runs.
 */
using DalmeLio.Core.Services;

namespace DalmeLio.BackupSync.Backup.Jobs
{
    public class BackupJobParameters : BaseScheduledJobParameters
    {
        public string BackupId { get; set; }
    }
}
