/*
 * Turns changes to backups, syncs, schedules, folder notifications and scheduled transfers into
 * typed notification messages and pushes them through the trigger service. Each helper builds one
 * message, fills in the item, an id, a list of items or progress text, and awaits Push. The
 * returned task therefore completes when Push completes, and an exception from Push reaches the
 * caller. Added and updated messages carry the whole item, removed messages carry only the id,
 * progress messages carry the item's id with the text, and ended messages carry the item together
 * with its run record.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Models.Backup;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Models.Schedule;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Models.Sync;
using DalmeLio.Requests.Notifications.Backup;
using DalmeLio.Requests.Notifications.FolderNotification;
using DalmeLio.Requests.Notifications.Schedule;
using DalmeLio.Requests.Notifications.ScheduledTransfer;
using DalmeLio.Requests.Notifications.Sync;

namespace DalmeLio.BackupSync.Extensions;

public static class TriggerExtensions
{
    /// <summary>
    /// Subscribers get the full BackupItem, not just its id, so they can show the new backup
    /// without reading storage.
    /// </summary>
    public static async Task SendBackupItemAdded(this ITriggerService triggerService, BackupItem item)
    {
        await triggerService.Push(new BackupItemAdded
        {
            Item = item
        });
    }

    public static async Task SendSyncAdded(this ITriggerService triggerService, SyncItem item)
    {
        await triggerService.Push(new SyncAdded
        {
            Item = item
        });
    }

    public static async Task SendScheduleAdded(this ITriggerService triggerService, ScheduleItem item)
    {
        await triggerService.Push(new ScheduleAdded
        {
            Item = item
        });
    }

    public static async Task SendFolderNotificationAdded(this ITriggerService triggerService, FolderNotificationItem item)
    {
        await triggerService.Push(new FolderNotificationAdded
        {
            Item = item
        });
    }


    /// <summary>
    /// Only the id is sent because the item may already be gone from storage. Subscribers match it
    /// against the backups they hold.
    /// </summary>
    public static async Task SendBackupRemoved(this ITriggerService triggerService, string id)
    {
        await triggerService.Push(new BackupItemRemoved
        {
            Id = id
        });
    }

    /// <summary>
    /// Every backup with missed runs goes out in one message holding the whole list, rather than
    /// one message per backup.
    /// </summary>
    public static async Task SendMissedRuns(this ITriggerService triggerService, List<BackupItem> runs)
    {
        await triggerService.Push(new MissedBackupRunsFound
        {
            Backups = runs
        });
    }

    public static async Task SendSyncRemoved(this ITriggerService triggerService, string id)
    {
        await triggerService.Push(new SyncRemoved
        {
            Id = id
        });
    }

    public static async Task SendScheduleRemoved(this ITriggerService triggerService, string id)
    {
        await triggerService.Push(new ScheduleRemoved
        {
            Id = id
        });
    }

    public static async Task SendFolderNotificationRemoved(this ITriggerService triggerService, string id)
    {
        await triggerService.Push(new FolderNotificationRemoved
        {
            Id = id
        });
    }

    public static async Task SendBackupUpdated(this ITriggerService triggerService, BackupItem model)
    {
        await triggerService.Push(new BackupItemUpdated
        {
            Item = model
        });
    }

    /// <summary>
    /// Only item.Id goes into the message, so item must not be null. A null item throws before
    /// anything is pushed.
    /// </summary>
    public static async Task SendBackupProgressUpdate(this ITriggerService triggerService, BackupItem item, string progress)
    {
        await triggerService.Push(new BackupProgressChanged
        {
            BackupId = item.Id,
            Progress = progress
        });
    }

    /// <summary>
    /// The backup and the run that just ended travel together, so a handler can update both the
    /// item and its run history from one message.
    /// </summary>
    public static async Task SendBackupEnded(this ITriggerService triggerService, BackupItem item, BackupRun run)
    {
        await triggerService.Push(new BackupEnded
        {
            Backup = item,
            BackupRun = run
        });
    }

    public static async Task SendSyncUpdated(this ITriggerService triggerService, SyncItem model)
    {
        await triggerService.Push(new SyncUpdated
        {
            Item = model
        });
    }

    public static async Task SendScheduleUpdated(this ITriggerService triggerService, ScheduleItem model)
    {
        await triggerService.Push(new ScheduleUpdated
        {
            Item = model
        });
    }

    public static async Task SendFolderNotificationUpdated(this ITriggerService triggerService, FolderNotificationItem model)
    {
        await triggerService.Push(new FolderNotificationUpdated
        {
            Item = model
        });
    }

    /// <summary>
    /// The whole list of folder notifications with missed runs is sent in one message.
    /// </summary>
    public static async Task SendMissedFolderNotificationRuns(this ITriggerService triggerService, List<FolderNotificationItem> items)
    {
        await triggerService.Push(new MissedFolderNotificationRunsFound
        {
            FolderNotifications = items
        });
    }

    /// <summary>
    /// As with backups, the message carries the item's id and the text, and a null item throws
    /// before Push.
    /// </summary>
    public static async Task SendFolderNotificationProgressUpdate(this ITriggerService triggerService, FolderNotificationItem item, string progress)
    {
        await triggerService.Push(new FolderNotificationProgressChanged
        {
            FolderNotificationId = item.Id,
            Progress = progress
        });
    }

    /// <summary>
    /// Handled in this program by FolderNotificationNotificationHandlers, which passes the item and
    /// run on to the folder notification service.
    /// </summary>
    public static async Task SendFolderNotificationEnded(this ITriggerService triggerService, FolderNotificationItem item, FolderNotificationRun run)
    {
        await triggerService.Push(new FolderNotificationEnded
        {
            FolderNotification = item,
            FolderNotificationRun = run
        });
    }

    public static async Task SendScheduledTransferItemAdded(this ITriggerService triggerService, ScheduledTransferItem item)
    {
        await triggerService.Push(new ScheduledTransferItemAdded
        {
            Item = item
        });
    }

    public static async Task SendScheduledTransferRemoved(this ITriggerService triggerService, string id)
    {
        await triggerService.Push(new ScheduledTransferItemRemoved
        {
            Id = id
        });
    }

    /// <summary>
    /// The list of scheduled transfers with missed runs is sent as a single message.
    /// </summary>
    public static async Task SendMissedScheduledTransferRuns(this ITriggerService triggerService, List<ScheduledTransferItem> items)
    {
        await triggerService.Push(new MissedScheduledTransferRunsFound
        {
            ScheduledTransfers = items
        });
    }

    public static async Task SendScheduledTransferUpdated(this ITriggerService triggerService, ScheduledTransferItem model)
    {
        await triggerService.Push(new ScheduledTransferItemUpdated
        {
            Item = model
        });
    }

    /// <summary>
    /// Only the id and the progress text are sent, so item must be non-null.
    /// </summary>
    public static async Task SendScheduledTransferProgressUpdate(this ITriggerService triggerService, ScheduledTransferItem item, string progress)
    {
        await triggerService.Push(new ScheduledTransferProgressChanged
        {
            ScheduledTransferId = item.Id,
            Progress = progress
        });
    }

    /// <summary>
    /// The item and its finished run are pushed together in one message.
    /// </summary>
    public static async Task SendScheduledTransferEnded(this ITriggerService triggerService, ScheduledTransferItem item, ScheduledTransferRun run)
    {
        await triggerService.Push(new ScheduledTransferEnded
        {
            ScheduledTransfer = item,
            ScheduledTransferRun = run
        });
    }
}
