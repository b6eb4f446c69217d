/*
 * Holds the scheduled-transfer feature's user settings on SettingsBase: list sort order, a warning
 * flag for closing and default notification rules. Each setter stores the value and raises
 * OnPropertyChanged with the property's name. Each getter supplies a default while its backing
 * field is unset.
 */
using System.Reflection;
using DalmeLio.Core.Models;
using DalmeLio.Core.Misc;
using DalmeLio.Models.Jobs;

namespace DalmeLio.Models.ScheduledTransfer
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class SettingsScheduledTransfer : SettingsBase
    {
        private JobSortBy? _sortBy;
        public JobSortBy SortBy
        {
            // An unset field yields the enum's zero value, while SortDirection below falls back to
            // Descending explicitly.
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
            get => _sortDirection ?? JobSortDirection.Descending;
            set
            {
                _sortDirection = value;
                OnPropertyChanged(nameof(SortDirection));
            }
        }

        private bool? _showWarningAboutScheduledTransfersOnClose;
        public bool ShowWarningAboutScheduledTransfersOnClose
        {
            // The ??= writes true into a null field on first read, so the default then stays
            // stored.
            get => (bool)(_showWarningAboutScheduledTransfersOnClose ??= true);
            set
            {
                _showWarningAboutScheduledTransfersOnClose = value;
                OnPropertyChanged(nameof(ShowWarningAboutScheduledTransfersOnClose));
            }
        }

        private NotificationRuleSet _defaultNotificationRules;
        public NotificationRuleSet DefaultNotificationRules
        {
            // Creates the rule set with NotificationRuleSet.CreateDefault() on first read and
            // keeps it, so later reads return that same instance until the setter replaces it.
            get => _defaultNotificationRules ??= NotificationRuleSet.CreateDefault();
            set
            {
                _defaultNotificationRules = value;
                OnPropertyChanged(nameof(DefaultNotificationRules));
            }
        }
    }
}
