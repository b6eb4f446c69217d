/*
 * Checks two calculations used by backup and sync jobs without touching the disk. The first turns
 * two folder listings into created, modified and deleted events, filtered by a flag mask. The
 * second turns a list of recent run outcomes and a paused flag into a health label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalmeLio.BackupSync.FolderNotifications;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Models.Jobs;
using Xunit;

namespace DalmeLio.Tests
{
    public class BackupSyncTests
    {
        [Fact]
        public void FolderSnapshotDiffFindsAddedChangedAndRemovedFiles()
        {
            var time = new DateTime(2026, 1, 1, 12, 0, 0);
            // kept.txt is the same in both lists, grown.txt changes size and time, gone.txt
            // disappears, new.txt appears and dir is in both, so three changes are expected.
            var previous = new List<FolderEntrySnapshot>
            {
                new FolderEntrySnapshot { Name = "kept.txt", Size = 10, LastModification = time },
                new FolderEntrySnapshot { Name = "grown.txt", Size = 10, LastModification = time },
                new FolderEntrySnapshot { Name = "gone.txt", Size = 5, LastModification = time },
                new FolderEntrySnapshot { Name = "dir", IsDirectory = true },
            };
            var current = new List<FolderEntrySnapshot>
            {
                new FolderEntrySnapshot { Name = "kept.txt", Size = 10, LastModification = time },
                new FolderEntrySnapshot { Name = "grown.txt", Size = 2048, LastModification = time.AddMinutes(1) },
                new FolderEntrySnapshot { Name = "new.txt", Size = 1, LastModification = time },
                new FolderEntrySnapshot { Name = "dir", IsDirectory = true },
            };

            var all = FolderNotificationDiff.DetectChanges(previous, current,
                FolderNotificationEventType.Created | FolderNotificationEventType.Deleted | FolderNotificationEventType.Modified);

            // The result order is not asserted: sorting puts Deleted last and then orders by name,
            // giving grown, new, gone whatever order DetectChanges returns.
            Assert.Equal(new[]
                {
                    ("grown.txt", FolderNotificationEventType.Modified),
                    ("new.txt", FolderNotificationEventType.Created),
                    ("gone.txt", FolderNotificationEventType.Deleted),
                },
                all.Select(c => (c.EntryName, c.EventType)).OrderBy(c => c.EventType == FolderNotificationEventType.Deleted).ThenBy(c => c.EntryName));

            // With only the Deleted flag set, the created and modified changes are filtered out.
            var onlyDeleted = FolderNotificationDiff.DetectChanges(previous, current, FolderNotificationEventType.Deleted);
            Assert.Equal("gone.txt", Assert.Single(onlyDeleted).EntryName);
            // Null listings on both sides give an empty result rather than an exception.
            Assert.Empty(FolderNotificationDiff.DetectChanges(null, null, FolderNotificationEventType.Created));
        }

        [Fact]
        public void RunHealthFollowsTheRecentOutcomes()
        {
            // The paused flag overrides the outcomes: even a failed run reports Paused.
            Assert.Equal(RunHealth.Paused, RunHealthCalculator.Calculate(new[] { RunOutcome.Failed }, true));
            Assert.Equal(RunHealth.NeverRun, RunHealthCalculator.Calculate(new RunOutcome[0], false));
            // A failure first in the list gives Failed, while a failure behind two successes gives
            // only Warning.
            Assert.Equal(RunHealth.Failed, RunHealthCalculator.Calculate(new[] { RunOutcome.Failed, RunOutcome.Success }, false));
            Assert.Equal(RunHealth.Warning, RunHealthCalculator.Calculate(new[] { RunOutcome.Success, RunOutcome.Success, RunOutcome.Failed }, false));
            // With WarningWindow successes ahead of it, the trailing failure no longer counts and
            // the result is Healthy.
            Assert.Equal(RunHealth.Healthy, RunHealthCalculator.Calculate(
                Enumerable.Repeat(RunOutcome.Success, RunHealthCalculator.WarningWindow).Append(RunOutcome.Failed), false));
        }
    }
}
