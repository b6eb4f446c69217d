/*
 * Folder notification page of the settings dialog. It supplies the page title and icon and exposes
 * two flags that read and write the base page's Settings object directly.
 */
using System.Linq.Expressions;
using DalmeLio.BackupSync.Views.FolderNotifications;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models.FolderNotification;
using NeatView.Controls;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications
{
    public class FolderNotificationSettingsVm :SettingsPageDialogViewModel<FolderNotificationSettingsDialog, SettingsFolderNotification>
    {
        public override string Title => "Folder Notification";
        public override object Icon => FlatIcon.Get("FolderNotificationIcon");

        public bool AutoDeleteInterruptedFolderNotificationData
        {
            get => Settings.AutoDeleteInterruptedFolderNotificationData;
            set
            {
                // Unlike the item view model, this setter writes and raises a change on every
                // assignment, even when the value is the same.
                Settings.AutoDeleteInterruptedFolderNotificationData = value;
                RaisePropertyChanged(()=> AutoDeleteInterruptedFolderNotificationData);
            }
        }

        public bool ShowWarningAboutScheduledFolderNotificationsOnClose
        {
            get => Settings.ShowWarningAboutScheduledFolderNotificationsOnClose;
            set
            {
                Settings.ShowWarningAboutScheduledFolderNotificationsOnClose = value;
                RaisePropertyChanged(()=> ShowWarningAboutScheduledFolderNotificationsOnClose);
            }
        }
    }
}
