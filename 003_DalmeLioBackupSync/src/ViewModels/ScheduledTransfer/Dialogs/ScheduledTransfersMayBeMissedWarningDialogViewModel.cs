/*
 * Asks how the application should go on when it closes while transfers are scheduled, and records
 * the answer for the caller. Both buttons write the inverse of DoNotShowAgain into the
 * scheduled-transfer settings object from SettingsService, set their own result flag and close the
 * dialog with a true result. The caller then reads CloseDalmelio or HideToTray once the dialog has
 * returned.
 */
using System.Windows.Input;
using DalmeLio.BackupSync.Views.ScheduledTransfer;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Models.ScheduledTransfer;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Dialogs
{
    /// <summary>
    /// Asked when the app is closing while transfers are scheduled. Exactly one of CloseDalmelio or
    /// HideToTray is set, and only on the matching button.
    /// </summary>
    public class ScheduledTransfersMayBeMissedWarningDialogViewModel : DialogViewModel<ScheduledTransfersMayBeMissedWarningDialog>
    {
        public ISettingsService SettingsService { get; set; }

        public override object Icon => FlatIcon.Get("TransferIcon");

        public override string Title => Loc.Get("ScheduledTransfer.Main.MissedWarning.Title");

        public ICommand HideToTrayCommand => new DelegateCommand(OnHideToTray);
        public ICommand CloseDalmelioCommand => new DelegateCommand(OnCloseDalmelio);


        public bool CloseDalmelio { get; private set; }
        public bool HideToTray { get; private set; }
        public bool DoNotShowAgain { get; set; }

        private void OnCloseDalmelio()
        {
            var settings = SettingsService.GetSettings<SettingsScheduledTransfer>();
            // Ticking the box turns the warning off: DoNotShowAgain true stores false in
            // ShowWarningAboutScheduledTransfersOnClose.
            settings.ShowWarningAboutScheduledTransfersOnClose = !DoNotShowAgain;
            CloseDalmelio = true;
            CloseDialog(true);
        }

        private void OnHideToTray()
        {
            var settings = SettingsService.GetSettings<SettingsScheduledTransfer>();
            settings.ShowWarningAboutScheduledTransfersOnClose = !DoNotShowAgain;
            HideToTray = true;
            CloseDialog(true);
        }
    }
}
