/*
 * Runs the BackupSync module's services against local folders, through the application's container
 * and its event trigger. The first test runs a manual backup twice with retention limited to one
 * snapshot. It then adds scheduled backups with backdated Added times and checks which of them
 * Init reports as missed. The second test runs a manual scheduled transfer and a folder watcher
 * whose runs compare folder snapshots. It also updates the watcher while a run is blocked on its
 * lock, and adds and removes a sync pair. Completion is observed by subscribing to end events
 * before starting a run and waiting for them with a timeout.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using DalmeLio.BackupSync.Backup.Services;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using DalmeLio.BackupSync.FolderNotifications.Services;
using DalmeLio.BackupSync.ScheduledTransfer.Services;
using DalmeLio.BackupSync.Sync.Services;
using DalmeLio.Models.Backup;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Models.Sync;
using DalmeLio.Requests.Notifications.Backup;
using DalmeLio.Requests.Notifications.FolderNotification;
using DalmeLio.Requests.Notifications.ScheduledTransfer;
using LaunchType = DalmeLio.Models.Backup.LaunchType;
using ScheduleType = DalmeLio.Models.Backup.ScheduleType;
using MissedRunPolicyType = DalmeLio.Models.Backup.MissedRunPolicyType;
using Xunit;

namespace DalmeLio.Tests
{
    /// <summary>
    /// The BackupSync module as the program loads it (Modules/), on local folders.
    /// </summary>
    [Collection("Container")]
    public class BackupEngineTests
    {
        [Fact]
        public async Task Backup_runs_fill_a_finished_snapshot_folder_record_the_run_keep_as_many_as_retention_allows_and_missed_runs_are_found()
        {
            // The program is booted and the scheduler started before any service is resolved and
            // used.
            CliTests.Boot();
            var container = ContainerService.GetContainer();
            var scheduler = container.Resolve<ISchedulerService>();
            await ContainerFixture.StartSchedulerOnce(scheduler);
            var backups = container.Resolve<IBackupService>();
            var trigger = container.Resolve<ITriggerService>();
            var manager = AccountsProvider.Instance.LocalAccount.GetConnectionManager();
            var source = ContainerFixture.TempFolder("bsrc");
            var target = ContainerFixture.TempFolder("bdst");
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            var sourceFolder = manager.GetItemByPath(source, true);

            // Manual launch, so runs happen only through Run; retention keeps at most one backup.
            var id = await backups.Add(new BackupItem
            {
                Name = "docs", LaunchType = LaunchType.Manual,
                SourceParentFolder = sourceFolder, SourceItems = (await manager.GetFolderContent(sourceFolder)).ToList(),
                TargetFolder = manager.GetItemByPath(target, true), TargetParentFolder = manager.GetItemByPath(Path.GetDirectoryName(target), true),
                IsRetentionEnabled = true, RetentionType = RetentionType.MaxBackups, RetentionBackupsAmount = 1,
            }, false);
            for (var i = 0; i < 2; i++)
            {
                var ended = new TaskCompletionSource<BackupEnded>();
                var subscriber = new object();
                // Subscribing before Run means the end event cannot be missed; the filter ignores
                // end events of other backups.
                await trigger.Subscribe<BackupEnded>(subscriber, e => { if (e.Backup.Id == id) ended.TrySetResult(e); });
                await backups.Run(id);
                // WaitAsync throws TimeoutException if no end event arrives within 30 seconds.
                await ended.Task.WaitAsync(TimeSpan.FromSeconds(30));
                trigger.UnsubscribeFromAll(subscriber);
                await Task.Delay(1500);                                   // the retention job runs after the run
                // On the second pass retention has removed the older snapshot. Reading the folder
                // of Runs[0] therefore succeeds only if Runs[0] is the newest run.
                var run = (await backups.Get(id)).Runs[0];
                Assert.Equal(BackupRunStatus.Success, run.Status);
                Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, run.FolderName, "a.txt")));
            }
            var backup = await backups.Get(id);
            // Both runs stay recorded even though only one snapshot folder remains.
            Assert.Equal(2, backup.Runs.Count);
            Assert.Single(Directory.GetDirectories(target));             // one snapshot kept, none left as _part

            // A daily backup at 03:00 with the Notify policy for missed runs.
            var missed = await backups.Add(new BackupItem
            {
                Name = "nightly", LaunchType = LaunchType.Scheduled, ScheduleType = ScheduleType.Daily, ScheduleDailyAt = TimeSpan.FromHours(3),
                MissedRunPolicy = MissedRunPolicyType.Notify, SourceParentFolder = sourceFolder, SourceItems = backup.SourceItems,
                TargetFolder = manager.GetItemByPath(target, true),
            }, false);
            var stored = await backups.Get(missed);
            // Backdating Added by three days puts several 03:00 slots between adding and now.
            stored.Added = DateTimeOffset.Now.AddDays(-3);
            await backups.Update(stored);
            await scheduler.DeleteJob($"Backup_{missed}");              // as at a start: nothing is scheduled yet
            // "Every hour": one whose start passed while the program was closed, one whose start is ahead.
            async Task<string> Hourly(int startInMinutes, int addedMinutesAgo)
            {
                // startInMinutes sets the first hourly start relative to now, and addedMinutesAgo
                // backdates Added.
                var every = await backups.Add(new BackupItem
                {
                    Name = "hourly", LaunchType = LaunchType.Scheduled, ScheduleType = ScheduleType.Every, ScheduleEvery = TimeSpan.FromHours(1),
                    ScheduleEveryStartingTime = DateTime.Now.AddMinutes(startInMinutes), MissedRunPolicy = MissedRunPolicyType.Notify,
                    SourceParentFolder = sourceFolder, SourceItems = backup.SourceItems, TargetFolder = manager.GetItemByPath(target, true),
                }, false);
                var item = await backups.Get(every);
                item.Added = DateTimeOffset.Now.AddMinutes(-addedMinutesAgo);
                await backups.Update(item);
                // As with the daily backup, the job is removed, so only Init can find a missed
                // start.
                await scheduler.DeleteJob($"Backup_{every}");
                return every;
            }
            // Added 40 minutes ago with its first start 30 minutes ago, so one start passed while
            // nothing ran.
            var passed = await Hourly(-30, 40);
            // Added 120 minutes ago but with its first start 30 minutes ahead, so no start has
            // passed yet.
            var ahead = await Hourly(30, 120);
            var found = new TaskCompletionSource<MissedBackupRunsFound>();
            // The TaskCompletionSource also serves as the subscriber key for the later
            // unsubscribe.
            await trigger.Subscribe<MissedBackupRunsFound>(found, e => found.TrySetResult(e));
            // Init raises MissedBackupRunsFound carrying the backups whose starts passed.
            await backups.Init();
            var reported = (await found.Task.WaitAsync(TimeSpan.FromSeconds(10))).Backups;
            trigger.UnsubscribeFromAll(found);
            Assert.Contains(reported, b => b.Id == missed);
            Assert.Contains(reported, b => b.Id == passed);
            Assert.DoesNotContain(reported, b => b.Id == ahead);
        }
        /// <summary>
        /// Subscribes to the first event of type T from any source and then runs the action. It
        /// waits up to 30 seconds, unsubscribes and pauses 300 ms before returning the event.
        /// </summary>
        private static async Task<T> Ended<T>(Func<Task> run)
        {
            var trigger = ContainerService.GetContainer().Resolve<ITriggerService>();
            var ended = new TaskCompletionSource<T>();
            var subscriber = new object();
            await trigger.Subscribe<T>(subscriber, e => ended.TrySetResult(e));
            await run();
            var result = await ended.Task.WaitAsync(TimeSpan.FromSeconds(30));
            trigger.UnsubscribeFromAll(subscriber);
            await Task.Delay(300);
            return result;
        }

        [Fact]
        public async Task A_scheduled_transfer_copies_and_records_its_run_a_folder_notification_finds_each_change_and_sync_pairs_are_kept()
        {
            CliTests.Boot();
            var container = ContainerService.GetContainer();
            // Same boot and scheduler start as the first test.
            await ContainerFixture.StartSchedulerOnce(container.Resolve<ISchedulerService>());
            var manager = AccountsProvider.Instance.LocalAccount.GetConnectionManager();
            var source = ContainerFixture.TempFolder("tsrc");
            var target = ContainerFixture.TempFolder("tdst");
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            var sourceFolder = manager.GetItemByPath(source, true);

            var transfers = container.Resolve<IScheduledTransferService>();
            var id = await transfers.Add(new ScheduledTransferItem
            {
                Name = "copy", LaunchType = DalmeLio.Models.ScheduledTransfer.LaunchType.Manual, SourceParentFolder = sourceFolder,
                SourceItems = (await manager.GetFolderContent(sourceFolder)).ToList(), TargetFolder = manager.GetItemByPath(target, true),
            }, false);
            // Waits for the transfer's end event, after which the copy exists and exactly one run
            // is recorded.
            await Ended<ScheduledTransferEnded>(() => transfers.Run(id));
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal(ScheduledTransferRunStatus.Success, (await transfers.Get(id)).Runs.Single().Status);

            var notifications = container.Resolve<IFolderNotificationService>();
            // gone.txt exists before the first watcher run, so its later deletion counts as a
            // change.
            File.WriteAllText(Path.Combine(target, "gone.txt"), "1");
            var watch = await notifications.Add(new FolderNotificationItem
            {
                Name = "watch", LaunchType = FolderNotificationLaunchType.Manual, Channel = FolderNotificationChannelType.Bell,
                WatchedEvents = FolderNotificationEventType.Created | FolderNotificationEventType.Deleted | FolderNotificationEventType.Modified,
                MonitoredFolder = manager.GetItemByPath(target, true), MonitoredFolderParent = manager.GetItemByPath(Path.GetDirectoryName(target), true),
            }, false);
            await Ended<FolderNotificationEnded>(() => notifications.Run(watch));      // the first run takes the snapshot
            await Task.Delay(1100);
            File.WriteAllText(Path.Combine(target, "new.txt"), "1");
            File.WriteAllText(Path.Combine(target, "a.txt"), "changed");
            File.Delete(Path.Combine(target, "gone.txt"));
            await Ended<FolderNotificationEnded>(() => notifications.Run(watch));
            // Three changes: new.txt created, a.txt modified and gone.txt deleted.
            Assert.Equal(3, (await notifications.Get(watch)).Runs[0].Changes.Count);
            var held = await DalmeLio.Core.Misc.SingleLock.LockAsync(watch);         // a run of this watcher is still going
            // Not awaited yet, because this run stays blocked on the held lock.
            var late = Ended<FolderNotificationEnded>(() => notifications.Run(watch));
            await Task.Delay(1000);                                                  // the next run has read the watcher and waits
            var renamed = await notifications.Get(watch);
            renamed.Name = "renamed";
            // The rename is saved while the waiting run holds the copy of the watcher it read
            // earlier.
            await notifications.Update(renamed);
            // Releasing the lock lets the waiting run finish.
            held.Dispose();
            await late;
            // The finished run did not write back the name it read before the update.
            Assert.Equal("renamed", (await notifications.Get(watch)).Name);

            var sync = container.Resolve<ISyncService>();
            // A sync pair is added, then listed by GetAll, and is gone from that list after
            // Remove.
            var pair = await sync.Add(new SyncItem { SourceFolder = sourceFolder, TargetFolder = manager.GetItemByPath(target, true) });
            Assert.Contains(await sync.GetAll(), p => p.Id == pair);
            await sync.Remove(pair);
            Assert.DoesNotContain(await sync.GetAll(), p => p.Id == pair);
        }
    }
}
