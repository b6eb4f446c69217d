using System;
using System.Collections.Generic;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;

namespace DalmeLio.Models.Backup
{
    /// <summary>
    /// Stored backup job: sources, target, archive options, schedule, retention and notification
    /// rules.
    /// </summary>
    [Serializable]
    public class BackupItem
    {

        public string Id { get; set; }

        /// <summary>
        /// Stable identity of the paired local file, used to attribute log lines to this
        /// backup even across a rename.
        /// </summary>
        public string FileNameId { get; set; }


        public DateTimeOffset Added { get; set; }

        public BackupStatus Status { get; set; }

        public List<BackupRun> Runs { get; set; }

        // Specific properties
        public string Name { get; set; }

        public FileEntryBase SourceParentFolder { get; set; }

        public List<FileEntryBase> SourceItems { get; set; }

        public FileEntryBase TargetParentFolder { get; set; }

        public FileEntryBase TargetFolder { get; set; }

        // Compression and encryption are independent toggles that can be combined:
        // either one needs the runtime to stage the source tree into a zip and push
        // that single archive instead of the raw folder structure.
        // These flags default to false; no initializer is set on purpose, so stored
        // records that omit a field keep it off.
        public bool IsCompressionEnabled { get; set; }

        public bool IsEncryptionEnabled { get; set; }

        // Read/written through the helpers below.
        public string ProtectedPassword { get; set; }

        public int ZipCompressionLevel { get; set; }

        public LaunchType LaunchType { get; set; }

        public ScheduleType ScheduleType { get; set; }

        public TimeSpan ScheduleDailyAt { get; set; }

        public TimeSpan ScheduleWeeklyAt { get; set; }

        public TimeSpan ScheduleEvery { get; set; }

        public DateTime? ScheduleEveryStartingTime { get; set; }

        public DateTimeOffset? LastMissedRunFound { get; set; }

        public string ScheduleWeeklyDays { get; set; }

        public MissedRunPolicyType MissedRunPolicy { get; set; }

        public bool IsRetentionEnabled { get; set; }

        public RetentionType RetentionType { get; set; }

        public int RetentionDaysAmount { get; set; }

        public int RetentionBackupsAmount { get; set; }

        public NotificationRuleSet NotificationRules { get; set; }
    }

    /// <summary>
    /// Archive and password helpers for <see cref="BackupItem"/>. The protection level is
    /// fixed at AES-256, not a user-tunable setting.
    /// </summary>
    public static class BackupItemExtensions
    {
        /// <summary>
        /// The value passed as the protection level whenever encryption is on.
        /// </summary>
        public const int AesProtectionLevel = 256;

        /// <summary>
        /// Whether this backup needs to be staged and pushed as a single local
        /// zip archive rather than sources/targets as a regular folder tree.
        /// </summary>
        public static bool RequiresArchive(this BackupItem backup)
        {
            // A null backup needs no archive.
            return backup != null && (backup.IsCompressionEnabled || backup.IsEncryptionEnabled);
        }

        /// <summary>
        /// The compression level actually passed to the ZIP library: the backup's
        /// chosen ZipCompressionLevel when compression is on, otherwise 0 (store
        /// only - still a valid archive to encrypt, but with no deflate applied).
        /// </summary>
        public static int EffectiveCompressionLevel(this BackupItem backup)
        {
            // Encryption without compression still yields level 0, so a store-only archive is
            // encrypted.
            return backup != null && backup.IsCompressionEnabled
                ? backup.ZipCompressionLevel
                : 0;
        }

        /// <summary>
        /// The protection level actually passed to the ZIP library: AES-256 when
        /// encryption is on, otherwise 0 (no encryption, no password applied).
        /// </summary>
        public static int EffectiveProtectionLevel(this BackupItem backup)
        {
            // The password is applied only when this value is nonzero.
            return backup != null && backup.IsEncryptionEnabled
                ? AesProtectionLevel
                : 0;
        }

        /// <summary>
        /// Decrypts and returns the backup's archive password, or null if there is no backup.
        /// </summary>
        public static string GetEncryptionPassword(this BackupItem backup)
        {
            // The stored blob is passed as is, even when it is null.
            return backup == null
                ? null
                : DpapiProtectedString.Unprotect(backup.ProtectedPassword);
        }

        /// <summary>
        /// Encrypts (and then stores) the backup's archive password with DPAPI
        /// (see <see cref="DpapiProtectedString"/>). An empty password clears the stored
        /// blob. Returns false if there is no backup or protection fails, in which case
        /// the backup's prior stored blob (if any) is left untouched.
        /// </summary>
        public static bool SetEncryptionPassword(this BackupItem backup, string password)
        {
            if (backup == null)
            {
                return false;
            }

            // A null or empty password clears the blob and counts as success.
            if (string.IsNullOrEmpty(password))
            {
                backup.ProtectedPassword = null;
                return true;
            }

            var protectedValue = DpapiProtectedString.Protect(password);
            // An empty result counts as a failure, and the old blob is kept.
            if (string.IsNullOrEmpty(protectedValue))
            {
                return false;
            }

            backup.ProtectedPassword = protectedValue;
            return true;
        }
    }
}
