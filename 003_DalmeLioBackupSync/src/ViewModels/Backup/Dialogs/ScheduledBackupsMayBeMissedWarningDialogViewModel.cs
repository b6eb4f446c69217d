/*
 * Records the user's answer to the exit warning about scheduled backups, and updates the backup
 * setting that decides whether the warning appears again. Each command sets exactly one of the two
 * result flags and then closes the dialog with true.
 */
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Models.Backup;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System.Windows.Input;

namespace DalmeLio.BackupSync.ViewModels.Backup.Dialogs
{
    /// <summary>
    /// Asked on exit while scheduled jobs exist. The caller reads CloseDalmelio or HideToTray to
    /// choose what to do.
    /// </summary>
    public class ScheduledBackupsMayBeMissedWarningDialogViewModel : DialogViewModel<ScheduledBackupsMayBeMissedWarningDialog>
    {
        public ISettingsService SettingsService { get; set; }
        public override object Icon => FlatIcon.Get("TransferIcon");
        public override string Title => Loc.Get("Backup.Main.MissedWarning.Title");
        public ICommand HideToTrayCommand => new DelegateCommand(OnHideToTray);
        public ICommand CloseDalmelioCommand => new DelegateCommand(OnCloseDalmelio);
        public bool CloseDalmelio { get; private set; }
        public bool HideToTray { get; private set; }
        public bool DoNotShowAgain { get; set; }

        private void OnCloseDalmelio()
        {
            // Both buttons overwrite the setting: ticking DoNotShowAgain turns the warning off,
            // and leaving it unticked turns it back on.
            SettingsService.GetSettings<SettingsBackup>().ShowWarningAboutScheduledBackupsOnClose = !DoNotShowAgain;
            CloseDalmelio = true;
            CloseDialog(true);
        }
        private void OnHideToTray()
        {
            SettingsService.GetSettings<SettingsBackup>().ShowWarningAboutScheduledBackupsOnClose = !DoNotShowAgain;
            HideToTray = true;
            CloseDialog(true);
        }
    }
}
