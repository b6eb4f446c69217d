using System.Reflection;
using DalmeLio.Core.Models;
using DalmeLio.Core.Misc;
using DalmeLio.Models.Jobs;

namespace DalmeLio.Models.Backup
{
    /// <summary>
    /// Names kept from renaming so stored settings still bind to these properties.
    /// </summary>
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class SettingsBackup : SettingsBase
    {
        private JobSortBy? _sortBy;
        public JobSortBy SortBy
        {
            // When unset, this falls back to the enum's default (zero) value.
            get => _sortBy.GetValueOrDefault();
            set
            {
                _sortBy = value;
                OnPropertyChanged(nameof(SortBy));
            }
        }

        private JobSortDirection? _sortDirection;
        public JobSortDirection SortDirection
        {
            // When unset, this falls back to Descending.
            get => _sortDirection ?? JobSortDirection.Descending;
            set
            {
                _sortDirection = value;
                OnPropertyChanged(nameof(SortDirection));
            }
        }

        private bool? _autoDeleteInterruptedBackupData;
        public bool AutoDeleteInterruptedBackupData
        {
            // An unset field (null) reads as true, and reading stores that true.
            get => (bool)(_autoDeleteInterruptedBackupData ??= true);
            set
            {
                _autoDeleteInterruptedBackupData = value;
                OnPropertyChanged(nameof(AutoDeleteInterruptedBackupData));
            }
        }

        /// <summary>
        /// When a destination backup is replaced, stage it into a temporary folder and swap it
        /// in only on success, so an interrupted or failed transfer leaves the prior backup
        /// intact instead of half-deleted - at the cost of holding both at once (roughly twice
        /// the destination disk space).
        /// </summary>
        private bool? _safeRestore;
        public bool SafeRestore
        {
            // Defaults to on; turning it off gives up the staged swap described above.
            get => (bool)(_safeRestore ??= true);
            set
            {
                _safeRestore = value;
                OnPropertyChanged(nameof(SafeRestore));
            }
        }

        private bool? _showWarningAboutScheduledBackupsOnClose;
        public bool ShowWarningAboutScheduledBackupsOnClose
        {
            // An unset field (null) reads as true, and reading stores that true.
            get => (bool)(_showWarningAboutScheduledBackupsOnClose ??= true);
            set
            {
                _showWarningAboutScheduledBackupsOnClose = value;
                OnPropertyChanged(nameof(ShowWarningAboutScheduledBackupsOnClose));
            }
        }

        private NotificationRuleSet _defaultNotificationRules;
        public NotificationRuleSet DefaultNotificationRules
        {
            // Created on first read when missing, so this getter never returns null.
            get => _defaultNotificationRules ??= NotificationRuleSet.CreateDefault();
            set
            {
                _defaultNotificationRules = value;
                OnPropertyChanged(nameof(DefaultNotificationRules));
            }
        }
    }
}
