/*
 * Holds one folder-notification job's stored settings and state. That covers the monitored folder
 * and its parent, which events to watch, the alert channel and recipient, and an alert cooldown.
 * It also keeps the last listing snapshot, the schedule and missed-run policy, and run retention.
 * Each run is kept as a FolderNotificationRun in Runs.
 */
using System;
using System.Collections.Generic;
using DalmeLio.Core.Models;

namespace DalmeLio.Models.FolderNotification
{
    [Serializable]
    public class FolderNotificationItem
    {
        public string Id { get; set; }

        public DateTimeOffset Added { get; set; }

        public FolderNotificationStatus Status { get; set; }

        /// <summary>
        /// Run history; how much of it is kept follows the retention settings below.
        /// </summary>
        public List<FolderNotificationRun> Runs { get; set; }

        // Specific properties
        public string Name { get; set; }

        public FileEntryBase MonitoredFolder { get; set; }

        public FileEntryBase MonitoredFolderParent { get; set; }

        /// <summary>
        /// The same FolderNotificationEventType that each FolderNotificationChange reports in its
        /// EventType.
        /// </summary>
        public FolderNotificationEventType WatchedEvents { get; set; }

        public FolderNotificationChannelType Channel { get; set; }

        public string EmailRecipient { get; set; }

        /// <summary>
        /// Stored in minutes as a plain int; LastAlertTime below is null until an alert time has
        /// been recorded.
        /// </summary>
        public int AlertCooldownMinutes { get; set; }

        public DateTimeOffset? LastAlertTime { get; set; }

        /// <summary>
        /// The folder listing as of LastSnapshotTime, one FolderEntrySnapshot per entry.
        /// </summary>
        public List<FolderEntrySnapshot> Snapshot { get; set; }

        public DateTimeOffset? LastSnapshotTime { get; set; }

        public FolderNotificationLaunchType LaunchType { get; set; }

        public FolderNotificationScheduleType ScheduleType { get; set; }

        public TimeSpan ScheduleDailyAt { get; set; }

        public TimeSpan ScheduleWeeklyAt { get; set; }

        public TimeSpan ScheduleEvery { get; set; }

        /// <summary>
        /// A plain DateTime, unlike the DateTimeOffset used by Added and LastMissedRunFound.
        /// </summary>
        public DateTime? ScheduleEveryStartingTime { get; set; }

        public DateTimeOffset? LastMissedRunFound { get; set; }

        public string ScheduleWeeklyDays { get; set; }

        public FolderNotificationMissedRunPolicyType MissedRunPolicy { get; set; }

        // retention properties
        public bool IsRetentionEnabled { get; set; }

        public FolderNotificationRetentionType RetentionType { get; set; }

        public int RetentionDaysAmount { get; set; }

        /// <summary>
        /// Kept next to RetentionDaysAmount; RetentionType sits alongside both.
        /// </summary>
        public int RetentionFolderNotificationsAmount { get; set; }
    }
}
