/*
 * Holds one scheduled transfer job: source items and their parent folder, the target folder,
 * optional zip compression and password protection, and the schedule. It also keeps the missed-run
 * policy, the rule for existing target files and the notification rules. Each run is kept as a
 * ScheduledTransferRun in Runs.
 */
using System;
using System.Collections.Generic;
using DalmeLio.Core.Models;
using DalmeLio.Core.Misc;

namespace DalmeLio.Models.ScheduledTransfer
{
    [Serializable]
    public class ScheduledTransferItem
    {
        public string Id { get; set; }

        public DateTimeOffset Added { get; set; }

        public ScheduledTransferStatus Status { get; set; }

        public List<ScheduledTransferRun> Runs { get; set; }

        // Specific properties
        public string Name { get; set; }

        public FileEntryBase SourceParentFolder { get; set; }

        public List<FileEntryBase> SourceItems { get; set; }

        public FileEntryBase TargetParentFolder { get; set; }

        public FileEntryBase TargetFolder { get; set; }

        public bool IsCompressionEnabled { get; set; }

        /// <summary>
        /// A flag of its own, separate from IsCompressionEnabled.
        /// </summary>
        public bool ZipPasswordProtectionEnabled { get; set; }

        /// <summary>
        /// Stored per job here, whereas BackupItem fixes its protection level at AES-256 in
        /// BackupItemExtensions.
        /// </summary>
        public int ZipProtectionLevel { get; set; }

        public string ZipPassword { get; set; }

        public int ZipCompressionLevel { get; set; }

        public LaunchType LaunchType { get; set; }

        public ScheduleType ScheduleType { get; set; }

        public TimeSpan ScheduleDailyAt { get; set; }

        public TimeSpan ScheduleWeeklyAt { get; set; }

        public TimeSpan ScheduleEvery { get; set; }

        public DateTime? ScheduleEveryStartingTime { get; set; }

        /// <summary>
        /// A schedule field BackupItem does not have; like ScheduleEveryStartingTime it is a
        /// nullable plain DateTime.
        /// </summary>
        public DateTime? ScheduleOnDate { get; set; }

        public DateTimeOffset? LastMissedRunFound { get; set; }

        public string ScheduleWeeklyDays { get; set; }

        public MissedRunPolicyType MissedRunPolicy { get; set; }

        /// <summary>
        /// What to do when a target file with the same name already exists (the filename
        /// collision policy).
        /// </summary>
        public OnTargetFileExistsAction OnTargetFileExists { get; set; }

        public NotificationRuleSet NotificationRules { get; set; }
    }
}
