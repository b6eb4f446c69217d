/*
 * Asks the user whether to quit or hide to the tray when the app is closed during active
 * transfers. Each command button writes the warning setting, sets its own result flag and closes
 * the dialog, so the caller reads exactly one true flag after a button press.
 */
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Transfers.GUI.Views;
using GalaSoft.MvvmLight;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Transfers.GUI.ViewModels
{
    /// <summary>
    /// Asks what to do when the app is closed while transfers run; the caller reads CloseDalmelio or
    /// HideToTray after the dialog closes, and both stay false if it is dismissed another way.
    /// </summary>
    public class ActiveTransferWarningDialogViewModel : DialogViewModel<ActiveTransfersWarningDialog>
    {
        /// <summary>
        /// Must be assigned before either button is pressed, because both handlers read the
        /// transfer settings through it.
        /// </summary>
        public ISettingsService SettingsService { get; set; }

        private bool _closeDalmelio;
        private bool _hideToTray;
        /// <summary>
        /// Bound to the dialog's checkbox; it is only read when one of the two buttons is pressed.
        /// </summary>
        private bool _doNotShowAgain;

        public ActiveTransferWarningDialogViewModel()
        {
        }

        public override object Icon
        {
            get { return FlatIcon.Get("ImportantWrap"); }
        }

        public override string Title
        {
            get { return Loc.Get("CloseDalmeLioWarningTitle"); }
        }

        public ICommand HideToTrayCommand
        {
            get { return new DelegateCommand(OnHideToTray); }
        }

        public ICommand CloseDalmelioCommand
        {
            get { return new DelegateCommand(OnCloseDalmelio); }
        }

        public bool CloseDalmelio
        {
            get { return _closeDalmelio; }
            private set { _closeDalmelio = value; }
        }

        public bool HideToTray
        {
            get { return _hideToTray; }
            private set { _hideToTray = value; }
        }

        /// <summary>
        /// Inverted into ShowWarningAboutUnfinishedTransfersOnClose, so checking it turns the
        /// warning off; closing the dialog without a button leaves the setting as it was.
        /// </summary>
        public bool DoNotShowAgain
        {
            get { return _doNotShowAgain; }
            set { _doNotShowAgain = value; }
        }

        /// <summary>
        /// The setting is written before the dialog closes, so the caller already sees the updated
        /// value when it reads CloseDalmelio.
        /// </summary>
        private void OnCloseDalmelio()
        {
            SettingsService.GetSettings<SettingsTransfers>().ShowWarningAboutUnfinishedTransfersOnClose =
                !DoNotShowAgain;
            CloseDalmelio = true;
            CloseDialog(true);
        }

        private void OnHideToTray()
        {
            SettingsService.GetSettings<SettingsTransfers>().ShowWarningAboutUnfinishedTransfersOnClose =
                !DoNotShowAgain;
            HideToTray = true;
            CloseDialog(true);
        }
    }
}
