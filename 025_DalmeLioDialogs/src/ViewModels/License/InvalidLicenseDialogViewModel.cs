/*
 * Shows a blocking dialog for an invalid-license notification and offers three ways out: open the
 * payment portal in a browser, reset the stored license and restart, or revalidate with the
 * server. The title and body switch to renewal wording when the notification code equals 1007.
 * Otherwise the body shows the notification's own message.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Views.License;
using DalmeLio.Requests.Notifications;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Squirrel;

namespace DalmeLio.Dialogs.ViewModels.License
{
    public class InvalidLicenseDialogViewModel : DialogViewModel<InvalidLicenseDialog>
    {
        private readonly InvalidLicenseNotification _details;

        public InvalidLicenseDialogViewModel(InvalidLicenseNotification details)
        {
            _details = details;
            // The dialog cannot be dismissed until a successful revalidation clears this flag.
            PreventClose = true;
        }

        private InvalidLicenseNotification Info()
        {
            return _details;
        }

        public override string Title
        {
            get { return Header(); }
        }

        public override object Icon
        {
            get { return FlatIcon.Get("hazard-sign-2"); }
        }

        /// <summary>
        /// Set by property injection, so it must be assigned before the reset or revalidate
        /// commands run.
        /// </summary>
        public ILicensingService LicensingService { get; set; }

        public ILogger<InvalidLicenseDialogViewModel> Logger { get; set; }

        public string BodyText
        {
            get { return Body(); }
        }

        public ICommand OpenPaymentPortalCommand
        {
            // Each read builds a new DelegateCommand instance.
            get { return new DelegateCommand(OpenPaymentPortal); }
        }

        public ICommand ResetLicenseCommand
        {
            get { return new DelegateCommand(ResetLicense); }
        }

        public ICommand RevalidateCommand
        {
            get { return new DelegateCommand(Revalidate); }
        }

        public bool IsSubscriptionExpired
        {
            get { return Info().Code == 1007; }
        }

        private void OpenPaymentPortal()
        {
            // UseShellExecute is needed so the URL opens in the default browser rather than being
            // treated as an executable.
            Process.Start(new ProcessStartInfo(ServiceEndpoints.BaseUrl + "/licensing") { UseShellExecute = true });
        }

        private string Body()
        {
            if (IsSubscriptionExpired)
            {
                return Loc.Get("App.License.Renew.Message");
            }
            return Info().Msg;
        }

        private string Header()
        {
            if (IsSubscriptionExpired)
            {
                return Loc.Get("App.License.Renew");
            }
            return Loc.Get("App.License.Invalid");
        }

        private void ResetLicense()
        {
            // The license is cleared before the restart, so the app starts again without the
            // stored license.
            LicensingService.Clear();
            UpdateManager.RestartApp();
        }

        /// <summary>
        /// This is async void, so every exception must be caught here or it would escape the
        /// command.
        /// </summary>
        private async void Revalidate()
        {
            var loader = new BusyDialogViewModel();
            try
            {
                // Not awaited, because awaiting would block until the busy overlay closes, and
                // validation must run while it is shown.
                Dialog.Overlay.ShowDialog(loader);
                await LicensingService.ValidateOnServer();
                await loader.Close(true);
                await Dialog.Overlay.ShowDialog(DialogsUtil.Information(Loc.Get("App.License.Activated.Message")));
                // The close flag is lifted only on success; on failure it stays set and the dialog
                // stays open for another try.
                PreventClose = false;
                await CloseDialog(true);
            }
            catch (Exception ex)
            {
                // Any failure, including a server rejection, closes the busy overlay first and
                // then shows an error that mentions needing internet.
                await loader.Close(true);
                await Dialog.Overlay.ShowDialog(DialogsUtil.ErrorV2(ex, "Core.Error", "App.Internet.Required"));
            }
        }
    }
}
