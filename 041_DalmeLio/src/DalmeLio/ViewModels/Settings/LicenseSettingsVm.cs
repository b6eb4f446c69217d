/*
 * Backs the license settings page by loading a LicenseInfo from the licensing service and exposing
 * its fields as read-only bindable properties. Loading the page, and each successful activation or
 * deactivation, calls UpdateLicenseVm. That method fetches the info again and raises change
 * notifications for every derived property. The two commands run a chain of overlay dialogs: a
 * prompt or confirmation, then a busy indicator while the service works, then a success or error
 * message. LicensingService is assigned from outside and must be set before the page loads,
 * because every path calls it without a null check.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using App.Views;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Dialogs.ViewModels.License;
using DalmeLio.Models;
using DalmeLio.Models.License;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.ViewModels.Settings
{
    public class LicenseSettingsVm : SettingsPageDialogViewModel<LicenseSettingsView, SettingsLicense>
    {
        /// <summary>
        /// Only assigned through the LicensingService property; the constructor leaves it unset.
        /// </summary>
        private ILicensingService _licensingService;
        /// <summary>
        /// Latest result of GetInfo. While it is null, every property below returns null or false.
        /// </summary>
        private LicenseInfo _license;

        public LicenseSettingsVm()
        {
        }

        public ILicensingService LicensingService
        {
            get { return _licensingService; }
            set { _licensingService = value; }
        }

        public override string Title => Loc.Get("license");
        public override object Icon => FlatIcon.Get(FlaticonMap.key);

        private LicenseInfo License
        {
            get { return _license; }
            set { _license = value; }
        }

        /// <summary>
        /// The prompt's result decides everything: if it is cancelled, the service is not called
        /// and the displayed license stays the same.
        /// </summary>
        public ICommand EnterLicenseKeyCommand =>
            new DelegateCommand(async () =>
            {
                var licenseKeyPromptDialogViewModel = new LicenseKeyPromptDialogViewModel();
                await Dialog.DialogOverlay.ShowDialog(new TitledDialogViewModel(licenseKeyPromptDialogViewModel));

                if (licenseKeyPromptDialogViewModel.DialogResult)
                {
                    var busyDialog   = new BusyDialogViewModel();

                    try
                    {
                        // Not awaited, because awaiting the overlay would wait until the busy
                        // dialog closes. It stays open while activation runs and is closed
                        // explicitly afterwards.
                        Dialog.DialogOverlay.ShowDialog(busyDialog);
                        await LicensingService.Activate(licenseKeyPromptDialogViewModel.Text);
                        // The page is refreshed while the busy dialog is still showing, so the new
                        // values are already in place when the success dialog opens.
                        await UpdateLicenseVm();
                        await busyDialog.Close(true);

                        var info = await LicensingService.GetInfo();
                        await Dialog.DialogOverlay.ShowDialog(
                            new LicenseActivatedViewModel(info).BuildUp().AsTitleDialog());
                    }
                    catch (Exception ex)
                    {
                        // Activation and refresh failures both end up here. The busy dialog is
                        // closed, and then the exception's message is shown as an error dialog.
                        await busyDialog.Close(true);

                        string body     = ex.GetMsg();
                        await Dialog.DialogOverlay.ShowDialog(DialogsUtil.Error(body));
                    }
                }
            });

        public ICommand DeactivateCommand =>
            new DelegateCommand(async () =>
            {
                var questionDialog = new TextMessageDialogViewModel(Loc.Get("license_reset_text"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                await Dialog.DialogOverlay.ShowDialog(questionDialog);
                // Any result other than Yes leaves the license untouched.
                if (questionDialog.Result == MessageBoxResult.Yes)
                {
                    var busyDialog = new BusyDialogViewModel();
                    try
                    {
                        Dialog.DialogOverlay.ShowDialog(busyDialog);
                        await LicensingService.DeactivateCurrentLicense();
                        await busyDialog.Close(true);
                        // Refreshed after deactivation so the page shows whatever the service now
                        // reports.
                        await UpdateLicenseVm();
                        await Dialog.DialogOverlay.ShowDialog(
                            DialogsUtil.Information(
                                Loc.Get("license_reset_done_text")));
                    }
                    catch (Exception ex)
                    {
                        await busyDialog.Close(true);
                        string text = ex.GetMsg();
                        await Dialog.DialogOverlay.ShowDialog(DialogsUtil.Error(text));
                    }
                }
            });

        public bool IsTrialLicense
        {
            // False for a non-trial license and also when no license is loaded.
            get { return License?.IsTrial ?? false; }
        }

        public bool IsFullLicense
        {
            // A full license means a non-empty tier. A Tier of null or "" gives false, and so does
            // a missing license, because License?.Tier is then null.
            get { return !string.IsNullOrEmpty(License?.Tier); }
        }

        public bool HasLicense
        {
            get { return License != null; }
        }

        public string Key
        {
            get { return License?.Key; }
        }

        public string LicensedTo
        {
            get { return License?.LicensedTo; }
        }

        public int? RemainingDays
        {
            get { return License?.RemainingDays; }
        }

        public string Tier
        {
            get { return License?.Tier; }
        }

        public string Type
        {
            get { return License?.Type; }
        }

        public DateTime? FreeUpdatesUntil
        {
            get { return License?.FreeUpdatesUntil; }
        }


        public ICommand CopyKeyToClipboardCommand =>
            new DelegateCommand(() => { Clipboard.SetText(Key); });

        public ICommand PurchaseCommand =>
            new DelegateCommand(LaunchPurchasePage);

        private void LaunchPurchasePage()
        {
            System.Diagnostics.Process.Start(
                "https://buy.paddle.com/product/PRODUCT_ID"
            );
        }

        /// <summary>
        /// Fills the fields from the service when the page is first displayed.
        /// </summary>
        protected override async Task OnLoaded()
        {
            await UpdateLicenseVm();
        }

        private async Task UpdateLicenseVm()
        {
            // The derived properties have no setters or notifications of their own, so each one is
            // raised here after the cached info changes. Any new property read from License needs
            // its own line below, or its bindings keep showing the old value.
            License = await LicensingService.GetInfo();

            RaisePropertyChanged(() => IsTrialLicense);
            RaisePropertyChanged(() => IsFullLicense);
            RaisePropertyChanged(() => HasLicense);
            RaisePropertyChanged(() => Key);
            RaisePropertyChanged(() => Tier);
            RaisePropertyChanged(() => Type);
            RaisePropertyChanged(() => LicensedTo);
            RaisePropertyChanged(() => RemainingDays);
            RaisePropertyChanged(() => FreeUpdatesUntil);
        }
    }
}
