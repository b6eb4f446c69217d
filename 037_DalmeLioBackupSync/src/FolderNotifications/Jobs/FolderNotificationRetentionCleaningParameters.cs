/*
 * Carries the id of the folder notification whose runs the retention cleaning job trims.
 */
using DalmeLio.Core.Services;

namespace DalmeLio.BackupSync.FolderNotifications.Jobs;

public class FolderNotificationRetentionCleaningParameters : BaseScheduledJobParameters
{
    public string FolderNotificationId { get; set; }
}
