/*
 * Tells the user the trial cannot be activated again, with the message filled in from the
 * configured trial length. It offers a link to buy a license or a button to close.
 */
using System.Diagnostics;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.Views.License;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.License
{
    public class TrialAlreadyUsedDialogViewModel : DialogViewModel<TrialAlreadyUsedDialog>
    {
        public override string Title => Loc.Get("LicenseActivationError.DialogTitle");
        public override object Icon => FlatIcon.Get("AuthorizationRibbonExpired");

        public string TrialAlreadyUsedBody => Loc.Get("LicenseActivationError.Body", ServiceEndpoints.TrialDays);

        public ICommand ContinueCommand => new DelegateCommand(Continue);
        public ICommand BuyLicenseCommand => new DelegateCommand(BuyLicense);

        private void BuyLicense()
        {
            Process.Start(new ProcessStartInfo(ServiceEndpoints.BaseUrl + "/Purchase/Trial_Used") { UseShellExecute = true });
        }

        private void Continue()
        {
            // Continue closes with true, and no command in this view model closes with false.
            CloseDialog(true);
        }
    }
}
