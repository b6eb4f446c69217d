/*
 * Backs the warning about scheduled folder notifications. Each of its two buttons records the
 * choice in CloseDalmelio or HideToTray, stores the inverse of DoNotShowAgain in
 * ShowWarningAboutScheduledFolderNotificationsOnClose in the folder notification settings, and
 * closes the dialog. If the dialog is closed any other way, both flags stay false and the setting
 * is left unchanged.
 */
using DalmeLio.Core.Base;
using DalmeLio.BackupSync.Views.FolderNotifications;
using DalmeLio.Models.FolderNotification;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System.Windows.Input;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications.Dialogs
{
    /// <summary>
    /// Asked before closing while scheduled notifications exist; the caller reads CloseDalmelio or
    /// HideToTray to decide what to do.
    /// </summary>
    public class FolderNotificationScheduleWarningDialogVm : DialogViewModel<FolderNotificationMayBeMissedWarningDialog>
    {
        public ISettingsService SettingsService { get; set; }

        public override object Icon
        {
            get { return FlatIcon.Get("TransferIcon"); }
        }

        public override string Title
        {
            get { return "Scheduled folder notifications may be missed"; }
        }

        public ICommand HideToTrayCommand
        {
            get { return new DelegateCommand(OnHideToTray); }
        }

        public ICommand CloseDalmelioCommand
        {
            get { return new DelegateCommand(OnCloseDalmelio); }
        }

        public bool CloseDalmelio { get; private set; }

        public bool HideToTray { get; private set; }

        public bool DoNotShowAgain { get; set; }

        private void OnCloseDalmelio()
        {
            // Ticking DoNotShowAgain writes false here, which turns the warning off; leaving it
            // unticked writes true.
            SettingsService.GetSettings<SettingsFolderNotification>().ShowWarningAboutScheduledFolderNotificationsOnClose = !DoNotShowAgain;
            CloseDalmelio = true;
            CloseDialog(true);
        }

        private void OnHideToTray()
        {
            SettingsService.GetSettings<SettingsFolderNotification>().ShowWarningAboutScheduledFolderNotificationsOnClose = !DoNotShowAgain;
            HideToTray = true;
            CloseDialog(true);
        }
    }
}
