using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using DalmeLio.BackupSync.Backup.Services;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using DalmeLio.Models.Backup;
using DalmeLio.Requests.Notifications.Backup;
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
                await trigger.Subscribe<BackupEnded>(subscriber, e => { if (e.Backup.Id == id) ended.TrySetResult(e); });
                await backups.Run(id);
                await ended.Task.WaitAsync(TimeSpan.FromSeconds(30));
                trigger.UnsubscribeFromAll(subscriber);
                await Task.Delay(1500);                                   // the retention job runs after the run
                var run = (await backups.Get(id)).Runs[0];
                Assert.Equal(BackupRunStatus.Success, run.Status);
                Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, run.FolderName, "a.txt")));
            }
            var backup = await backups.Get(id);
            Assert.Equal(2, backup.Runs.Count);
            Assert.Single(Directory.GetDirectories(target));             // one snapshot kept, none left as _part

            var missed = await backups.Add(new BackupItem
            {
                Name = "nightly", LaunchType = LaunchType.Scheduled, ScheduleType = ScheduleType.Daily, ScheduleDailyAt = TimeSpan.FromHours(3),
                MissedRunPolicy = MissedRunPolicyType.Notify, SourceParentFolder = sourceFolder, SourceItems = backup.SourceItems,
                TargetFolder = manager.GetItemByPath(target, true),
            }, false);
            var stored = await backups.Get(missed);
            stored.Added = DateTimeOffset.Now.AddDays(-3);
            await backups.Update(stored);
            await scheduler.DeleteJob($"Backup_{missed}");              // as at a start: nothing is scheduled yet
            var found = new TaskCompletionSource<MissedBackupRunsFound>();
            await trigger.Subscribe<MissedBackupRunsFound>(found, e => found.TrySetResult(e));
            await backups.Init();
            Assert.Contains((await found.Task.WaitAsync(TimeSpan.FromSeconds(10))).Backups, b => b.Id == missed);
            trigger.UnsubscribeFromAll(found);
        }
    }
}
