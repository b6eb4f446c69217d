/*
 * Carries the id of the backup a retention cleaning job targets.
 */
using DalmeLio.Core.Services;

namespace DalmeLio.BackupSync.Backup.Jobs
{
    public class RetentionCleaningParameters : BaseScheduledJobParameters
    {
        public string BackupId { get; set; }
    }
}
