/*
 * Wraps the "user" database of the storage service with add, update, remove and lookup helpers for
 * backups, syncs, schedules, folder notifications and scheduled transfers. Each public helper gets
 * its typed collection through a private getter and then makes one call on it: Insert, Update,
 * Delete by id, FindAll or FindById. No state is kept between calls. Every helper asks GetDatabase
 * for the collection again, so these helpers add no caching of their own.
 */
using System.Collections.Generic;
using DalmeLio.Core.Services.Storage;
using DalmeLio.Models.Backup;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Models.Schedule;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Models.Sync;

namespace DalmeLio.BackupSync.Extensions;

[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
public static class StorageExtensions
{
    /// <summary>
    /// Delete takes the item's id string, which is the same key that GetBackup uses with FindById.
    /// </summary>
    public static void RemoveBackup(this IStorageService storageService, string id)
    {
        storageService.GetBackupCollection().Delete(id);
    }

    public static void RemoveSchedule(this IStorageService storageService, string id)
    {
        storageService.GetScheduleCollection().Delete(id);
    }

    public static void RemoveSync(this IStorageService storageService, string id)
    {
        storageService.GetSyncCollection().Delete(id);
    }

    public static void RemoveFolderNotification(this IStorageService storageService, string id)
    {
        storageService.GetFolderNotificationCollection().Delete(id);
    }

    /// <summary>
    /// Insert is used for new items. Changes to an item that is already stored go through
    /// UpdateBackup.
    /// </summary>
    public static void AddBackup(this IStorageService storageService, BackupItem item)
    {
        storageService.GetBackupCollection().Insert(item);
    }

    public static void AddSync(this IStorageService storageService, SyncItem item)
    {
        storageService.GetSyncCollection().Insert(item);
    }

    public static void AddFolderNotification(this IStorageService storageService, FolderNotificationItem item)
    {
        storageService.GetFolderNotificationCollection().Insert(item);
    }

    public static void AddSchedule(this IStorageService storageService, ScheduleItem item)
    {
        storageService.GetScheduleCollection().Insert(item);
    }

    /// <summary>
    /// Update is given the whole item. The collection matches it to its stored record, so the item
    /// has to carry the id it was stored with.
    /// </summary>
    public static void UpdateBackup(this IStorageService storageService, BackupItem item)
    {
        storageService.GetBackupCollection().Update(item);
    }

    public static void UpdateSync(this IStorageService storageService, SyncItem item)
    {
        storageService.GetSyncCollection().Update(item);
    }

    public static void UpdateSchedule(this IStorageService storageService, ScheduleItem item)
    {
        storageService.GetScheduleCollection().Update(item);
    }

    public static void UpdateFolderNotification(this IStorageService storageService, FolderNotificationItem item)
    {
        storageService.GetFolderNotificationCollection().Update(item);
    }

    /// <summary>
    /// FindAll returns every backup in the collection, with no filtering or ordering applied here.
    /// </summary>
    public static List<BackupItem> GetBackups(this IStorageService storageService)
    {
        return storageService.GetBackupCollection().FindAll();
    }

    public static BackupItem GetBackup(this IStorageService storageService, string id)
    {
        return storageService.GetBackupCollection().FindById(id);
    }

    public static List<SyncItem> GetSyncs(this IStorageService storageService)
    {
        return storageService.GetSyncCollection().FindAll();
    }

    public static List<ScheduleItem> GetSchedules(this IStorageService storageService)
    {
        return storageService.GetScheduleCollection().FindAll();
    }

    public static List<FolderNotificationItem> GetFolderNotifications(this IStorageService storageService)
    {
        return storageService.GetFolderNotificationCollection().FindAll();
    }

    public static FolderNotificationItem GetFolderNotification(this IStorageService storageService, string id)
    {
        return storageService.GetFolderNotificationCollection().FindById(id);
    }

    /// <summary>
    /// The scheduled transfer helpers follow the same pattern as the other item types: delete by
    /// id, insert, update, find all and find by id.
    /// </summary>
    public static void RemoveScheduledTransfer(this IStorageService storageService, string id)
    {
        storageService.GetScheduledTransferCollection().Delete(id);
    }

    public static void AddScheduledTransfer(this IStorageService storageService, ScheduledTransferItem item)
    {
        storageService.GetScheduledTransferCollection().Insert(item);
    }

    public static void UpdateScheduledTransfer(this IStorageService storageService, ScheduledTransferItem item)
    {
        storageService.GetScheduledTransferCollection().Update(item);
    }

    public static List<ScheduledTransferItem> GetScheduledTransfers(this IStorageService storageService)
    {
        return storageService.GetScheduledTransferCollection().FindAll();
    }

    public static ScheduledTransferItem GetScheduledTransfer(this IStorageService storageService, string id)
    {
        return storageService.GetScheduledTransferCollection().FindById(id);
    }

    /// <summary>
    /// All five collection getters pass the same database name, "user". Every item type therefore
    /// lives in one database, and changing the name in one getter alone would move that type's data
    /// away from the rest.
    /// </summary>
    private static IDatabaseCollection<ScheduledTransferItem> GetScheduledTransferCollection(this IStorageService storageService)
    {
        return storageService.GetDatabase("user").GetCollection<ScheduledTransferItem>();
    }

    private static IDatabaseCollection<BackupItem> GetBackupCollection(this IStorageService storageService)
    {
        return storageService.GetDatabase("user").GetCollection<BackupItem>();
    }

    private static IDatabaseCollection<SyncItem> GetSyncCollection(this IStorageService storageService)
    {
        return storageService.GetDatabase("user").GetCollection<SyncItem>();
    }

    private static IDatabaseCollection<ScheduleItem> GetScheduleCollection(this IStorageService storageService)
    {
        return storageService.GetDatabase("user").GetCollection<ScheduleItem>();
    }

    private static IDatabaseCollection<FolderNotificationItem> GetFolderNotificationCollection(this IStorageService storageService)
    {
        return storageService.GetDatabase("user").GetCollection<FolderNotificationItem>();
    }
}
