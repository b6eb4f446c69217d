/*
 * Holds the folder-notification feature's user settings on SettingsBase. Each flag defaults to
 * true while unset, and its setter raises OnPropertyChanged with the property's name.
 */
using System.Reflection;
using DalmeLio.Core.Models;

namespace DalmeLio.Models.FolderNotification
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class SettingsFolderNotification : SettingsBase
    {
        private bool? _autoDeleteInterruptedFolderNotificationData;
        public bool AutoDeleteInterruptedFolderNotificationData
        {
            // The ??= writes true into a null backing field on its first read, so from then on the
            // field itself holds true rather than just reporting it.
            get => (bool)(_autoDeleteInterruptedFolderNotificationData ??= true);
            set
            {
                _autoDeleteInterruptedFolderNotificationData = value;
                OnPropertyChanged(nameof(AutoDeleteInterruptedFolderNotificationData));
            }
        }

        private bool? _showWarningAboutScheduledFolderNotificationsOnClose;
        public bool ShowWarningAboutScheduledFolderNotificationsOnClose
        {
            // Same lazy default as above: a null field becomes true on first read.
            get => (bool)(_showWarningAboutScheduledFolderNotificationsOnClose ??= true);
            set
            {
                _showWarningAboutScheduledFolderNotificationsOnClose = value;
                OnPropertyChanged(nameof(ShowWarningAboutScheduledFolderNotificationsOnClose));
            }
        }
    }
}
