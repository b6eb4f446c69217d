using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Views.License;
using DalmeLio.Models.License;
using DalmeLio.Requests.Services;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace DalmeLio.Dialogs.ViewModels.License
{
    /// <summary>
    /// Trial-ended dialog: buy, enter a key, extend the trial once, or drop to the free plan. Every
    /// path that completes clears PreventClose before closing, so the dialog can only be dismissed
    /// that way unless created with canDismiss.
    /// </summary>
    public class TrialExpiredDialogViewModel : DialogViewModel<TrialExpiredDialog>
    {
        public TrialExpiredDialogViewModel() : this(false) { }
        public TrialExpiredDialogViewModel(bool canDismiss)
        {
            // When canDismiss is false the user cannot close the dialog directly and must pick one
            // of the actions.
            PreventClose = !canDismiss;
        }

        public override string Title => Loc.Get("TrialExpiredDialog.Title");
        public override object Icon => FlatIcon.Get("FrownOutline");

        public ILicensingService LicensingService { get; set; }
        public IBackupRequestsService BackupRequestsService { get; set; }
        public IScheduledTransferRequestsService ScheduledTransferRequestsService { get; set; }
        public ILogger<TrialExpiredDialogViewModel> Logger { get; set; }

        public string Headline => Loc.Get("TrialExpiredDialog.Headline", ServiceEndpoints.TrialDays);
        public string Lead => Loc.Get("TrialExpiredDialog.Lead", ServiceEndpoints.BrandName);

        private readonly ProShowcaseViewModel showcase = new ProShowcaseViewModel();
        public ProShowcaseViewModel Showcase => showcase;

        /// <summary>
        /// Default text, shown until LoadPriceDisplayAsync replaces it with a live offer.
        /// </summary>
        private string buyText = Loc.Get("TrialExpiredDialog.Buy", ServiceEndpoints.BrandName, BuyPlanResolver.PriceUpgradeSuffix);
        public string BuyText
        {
            get => buyText;
            private set { buyText = value; RaisePropertyChanged(() => BuyText); }
        }

        // Optional context line under the buy button. Hidden when empty.
        private string offerSubText;
        public string OfferSubText
        {
            get => offerSubText;
            private set { offerSubText = value; RaisePropertyChanged(() => OfferSubText); RaisePropertyChanged(() => HasOfferSubText); }
        }
        public bool HasOfferSubText => !string.IsNullOrEmpty(offerSubText);

        // Drives the visibility of the "Extend your trial" card at the bottom of
        // the dialog. Computed in OnLoaded: only a trial that hasn't been extended
        // yet, and only when the licensing service allows it.
        private bool canExtendTrial;
        public bool CanExtendTrial
        {
            get => canExtendTrial;
            private set { canExtendTrial = value; RaisePropertyChanged(() => CanExtendTrial); }
        }

        public string ExtendOfferTitle => Loc.Get("TrialExpiredDialog.ExtendOffer.Title", ServiceEndpoints.BrandName);
        public string ExtendOfferBody => Loc.Get("TrialExpiredDialog.ExtendOffer.Body", ServiceEndpoints.TrialExtensionDays);

        /// <summary>
        /// Each get returns a new command instance wrapping the same handler.
        /// </summary>
        public ICommand ExtendTrialCommand => new DelegateCommand(ExtendTrial);
        public ICommand BuyFullLicenseCommand => new DelegateCommand(BuyFullLicense);
        public ICommand EnterLicenseKeyCommand => new DelegateCommand(EnterLicenseKey);
        public ICommand ContinueWithFreePlanCommand => new DelegateCommand(ContinueWithFreePlan);

        private async void ExtendTrial()
        {
            // Confirmation gate — a misclick shouldn't burn the user's one shot at
            // a trial extension. Cancelling returns to the dialog.
            var confirm = new TrialExtensionDialogViewModel().BuildUp();
            await Dialog.Overlay.ShowDialog(confirm.AsTitleDialog());
            // Closes only when the extension is confirmed; a cancel leaves this dialog open.
            if (confirm.DialogResult)
            {
                PreventClose = false;
                await CloseDialog(true);
            }
        }

        protected override async Task OnLoaded()
        {
            // Start loading the backup/sched counts for the showcase cards, independent
            // of whether the licensing fetch wins or fails.
            _ = showcase.LoadUsageAsync(BackupRequestsService, ScheduledTransferRequestsService);
            // Fire-and-forget the price offer for the buy button.
            _ = LoadPriceDisplayAsync();
            try
            {
                // A null info or any exception leaves CanExtendTrial false, keeping the card
                // hidden.
                var info = await LicensingService.GetInfo();
                // Single-shot offer — once the user has extended once, no further offers.
                CanExtendTrial = info != null && info.IsTrial && !info.IsExtendedTrial
                                 && await LicensingService.CanExtendTrial();
            }
            catch (Exception) { /* ignore — keep card hidden on transient errors */ }
        }

        private async Task LoadPriceDisplayAsync()
        {
            var display = await LicensePricing.GetPriceDisplayAsync("TrialExpiredDialog.Buy", LicenseTier.Pro, LicensingService);
            // Without an offer the default BuyText set at construction is kept and the sub-text
            // stays empty.
            if (display.HasOffer())
                GuiUtils.Invoke(() =>
                {
                    BuyText = display.Text;
                    OfferSubText = display.SubText;
                }, true);
        }

        private void BuyFullLicense()
        {
            LicensePricing.OpenPurchasePage("license");
        }

        // "Continue with a Free plan" — lets the user pick which items to keep,
        // then switches to the free tier.
        private async void ContinueWithFreePlan()
        {
            try
            {
                // A throw here or in SwitchToFree leaves the dialog open and shows the error
                // instead of closing.
                var picker = (await FreePlanPickerDialogViewModel.CreateAsync(BackupRequestsService, ScheduledTransferRequestsService)).BuildUp();
                // Nothing to spare → skip the picker and hand off to free spawn directly.
                if (!picker.IsEmpty)
                {
                    await Dialog.Overlay.ShowDialog(picker.AsTitleDialog(true));
                    // Any outcome other than SwitchToFree returns to this dialog with nothing
                    // changed.
                    if (picker.Outcome != FreePlanPickerOutcome.SwitchToFree)
                        return;
                }
                // Also reached when the picker is empty, with whatever KeptIds holds in that case.
                await LicensingService.SwitchToFree(picker.KeptIds);
                PreventClose = false;
                await CloseDialog(true);
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, "ContinueWithFreePlan failed");
                await Dialog.Overlay.ShowDialog(NeatView.Misc.DialogsUtil.ErrorV2(ex, "Error.Title", "Error.PleaseContactSupport"));
            }
        }

        private async void EnterLicenseKey()
        {
            var busyDlg = new BusyDialogViewModel();
            try
            {
                var prompt = new LicenseKeyPromptDialogViewModel();
                await Dialog.Overlay.ShowDialog(prompt.AsTitleDialog());
                if (!prompt.DialogResult) return;

                // Not awaited on purpose: awaiting ShowDialog would block until the busy dialog
                // closes, so activation would never start.
                Dialog.Overlay.ShowDialog(busyDlg);
                await LicensingService.Activate(prompt.Text);
                await busyDlg.Close(true);

                // Reloaded after activation so the confirmation shows the newly activated licence.
                var info = await LicensingService.GetInfo();
                var toShow = new LicenseActivatedViewModel(info).BuildUp();
                await Dialog.Overlay.ShowDialog(toShow.AsTitleDialog());

                PreventClose = false;
                await CloseDialog(true);
            }
            catch (Exception ex)
            {
                // Also reached when the prompt or activation fails before the busy dialog is
                // shown, so Close runs on a dialog that may never have been opened.
                await busyDlg.Close(true);
                await Dialog.Overlay.ShowDialog(NeatView.Misc.DialogsUtil.ErrorV2(ex, "Error.Title", "InAppProducts.LicenseDialog.TransactionErrorMessage"));
            }
        }
    }
}
