/*
 * Drives a license activation dialog that cannot be closed until a license is obtained. On load it
 * asks the licensing service for the current license info and publishes whether none exists or the
 * trial has expired. Its trial and key commands call the service, show a success notice and close
 * with a true result, or show the error and leave the dialog open. The service must be assigned
 * before load or before any command runs.
 */
using DalmeLio.Core.Services;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Core.Misc;
using DalmeLio.Resources;
using DalmeLio.Services;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.ViewModels
{
    public class LicenseActivationDialogViewModel : DialogViewModel<DialogButtons>
    {
        private ILicensingService? _licensingService;
        private Models.License.LicenseInfo? _info;

        public LicenseActivationDialogViewModel()
        {
            // Stays true until an activation succeeds, and each activation command clears it just
            // before closing.
            PreventClose = true;
        }

        public override string Title => AppStrings.MESSAGE__LICENSE_ACTIVATION;

        public ILicensingService? LicensingService
        {
            get => _licensingService;
            set => _licensingService = value;
        }

        private Models.License.LicenseInfo? GetInfo()
        {
            return _info;
        }

        private void SetInfo(Models.License.LicenseInfo? info)
        {
            _info = info;
        }

        /// <summary>
        /// False when no info is loaded, so at most one of this and IsNoLicense is true; both false
        /// means info exists and is not expired.
        /// </summary>
        public bool IsTrialExpired => GetInfo()?.IsExpired ?? false;

        public bool IsNoLicense => GetInfo() == null;

        private bool _isActivatingLicense;

        public bool IsActivatingLicense
        {
            get => _isActivatingLicense;
            set
            {
                // Equal values return early so no redundant change notification fires.
                if (value == _isActivatingLicense)
                    return;
                _isActivatingLicense = value;
                RaisePropertyChanged(nameof(IsActivatingLicense));
            }
        }
        private bool _isActivatingTrial;

        public bool IsActivatingTrial
        {
            get => _isActivatingTrial;
            set
            {
                if (value == _isActivatingTrial)
                    return;
                _isActivatingTrial = value;
                RaisePropertyChanged(nameof(IsActivatingTrial));
            }
        }
        /// <summary>
        /// The expression body builds a new command on each read, and IsActivatingTrial is reset in
        /// finally whether activation succeeds or fails.
        /// </summary>
        public ICommand ActivateTrialCommand => new DelegateCommand(async () =>
        {
            try
            {
                IsActivatingTrial = true;
                await LicensingService!.ActivateTrial();

                await Dialog!.ShowDialog(
                    DialogsUtil.Information(AppStrings.LABEL__LICENSE_AVAILABLE),
                    unfoldPopups: true
                );

                PreventClose = false;
                await CloseDialog(true);
            }
            catch (Exception ex)
            {
                // The error text goes to an error dialog and this dialog stays open for another
                // try.
                string errorText = ex.GetException();
                await Dialog!.ShowDialog(DialogsUtil.Error(errorText), unfoldPopups: true);
            }
            finally 
            {
                IsActivatingTrial = false;
            }
        });

        /// <summary>
        /// IsActivatingLicense turns on before the key prompt opens; cancelling the prompt skips
        /// activation and the finally block clears the flag.
        /// </summary>
        public ICommand EnterLicenseKeyCommand => new DelegateCommand(async () =>
        {
            try
            {
                IsActivatingLicense = true;

                EnterLicenseKeyDialogViewModel dlg = new();

                await Dialog!.ShowDialog(dlg, unfoldPopups: true);

                if (dlg.DialogResult)
                {
                    await LicensingService!.Activate(dlg.Text!);
                    await Dialog!.ShowDialog(
                        DialogsUtil.Information(AppStrings.LABEL__LICENSE_AVAILABLE),
                        unfoldPopups: true
                    );

                    PreventClose = false;
                    await CloseDialog(true);
                }
            }
            catch (Exception ex)
            {
                string errorText = ex.GetException();
                await Dialog!.ShowDialog(DialogsUtil.Error(errorText), unfoldPopups: true);
            }
            finally
            {
                IsActivatingLicense = false;
            }
        });

        public ICommand PurchaseCommand => new DelegateCommand(() =>
        {
            Process.Start(@"https://www.store.example/purchase.html");
        });

        protected override async Task OnLoaded()
        {
            SetInfo(
                await LicensingService!.GetInfo()
            );
            UpdateInformation();
        }

        private void UpdateInformation()
        {
            // IsTrialExpired and IsNoLicense have no setters, so bindings only refresh through
            // these explicit notifications after _info is replaced.
            RaisePropertyChanged(() => IsTrialExpired);
            RaisePropertyChanged(() => IsNoLicense);
        }
    }
}
