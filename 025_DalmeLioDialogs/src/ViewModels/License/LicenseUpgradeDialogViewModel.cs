/*
 * Drives the Pro upgrade dialog, which offers four actions: buy, compare plans, start a trial, or
 * enter a license key. On load it reads whether the trial was used and starts the showcase usage
 * load and the offer-pricing lookup without awaiting them. It then queries license info to fill
 * the trial status. Trial activation and key entry both show a busy overlay, call the licensing
 * service, show a result dialog, and then close this dialog after clearing PreventClose.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Misc;
using DalmeLio.Models.License;
using DalmeLio.Requests.Services;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.License
{
    public class LicenseUpgradeDialogViewModel : DialogViewModel<Views.License.LicenseUpgradeDialog>
    {
        /// <summary>
        /// Created once with the view model; OnLoaded starts its usage load using the two request
        /// services.
        /// </summary>
        private readonly ProShowcaseViewModel _showcase = new ProShowcaseViewModel();

        private bool _isTrialUsed;
        /// <summary>
        /// These services are assigned through the public properties, not the constructor. OnLoaded
        /// and the commands dereference the licensing service without a null check, so it must be
        /// set before the dialog loads.
        /// </summary>
        private ILicensingService _licensingService;
        private IBackupRequestsService _backupRequestsService;
        private IScheduledTransferRequestsService _scheduledTransferRequestsService;
        private ILogger<LicenseUpgradeDialogViewModel> _logger;

        private string _trialStatusText;
        private bool _isTrialRunning;
        /// <summary>
        /// This default stays visible unless ApplyOfferPricing finds an offer and replaces it.
        /// </summary>
        private string _buyText = Loc.Get("buy_bare_format", ServiceEndpoints.BrandName, "pricing_full_upgrade_price");
        private string _offerSubText;

        public LicenseUpgradeDialogViewModel()
        {
        }

        public override string Title
        {
            get { return Loc.Get("pro_upgrade_title"); }
        }

        public override object Icon
        {
            get { return FlatIcon.Get("upgrade.png"); }
        }

        public string TrialButtonTitle
        {
            get { return Loc.Get("pro_upgrade_trial_cta", ServiceEndpoints.TrialDays); }
        }

        public ILicensingService LicensingService { get => _licensingService; set => _licensingService = value; }
        public IBackupRequestsService BackupRequestsService { get => _backupRequestsService; set => _backupRequestsService = value; }
        public IScheduledTransferRequestsService ScheduledTransferRequestsService { get => _scheduledTransferRequestsService; set => _scheduledTransferRequestsService = value; }
        public ILogger<LicenseUpgradeDialogViewModel> Logger { get => _logger; set => _logger = value; }

        public ICommand BuyFullLicenseCommand
        {
            // Each read of a command property builds a new DelegateCommand around the same private
            // method.
            get { return new DelegateCommand(BuyFullLicense); }
        }

        public ICommand ComparePlansCommand
        {
            get { return new DelegateCommand(ComparePlans); }
        }

        public ICommand ActivateTrialCommand
        {
            get { return new DelegateCommand(ActivateTrial); }
        }

        public ICommand EnterLicenseKeyCommand
        {
            get { return new DelegateCommand(EnterLicenseKey); }
        }

        public ProShowcaseViewModel Showcase => _showcase;

        public bool IsTrialUsed
        {
            get => _isTrialUsed;
            set
            {
                // Returning on an unchanged value skips redundant notifications; CanStartTrial is
                // raised too because it is derived from this field.
                if (value == _isTrialUsed)
                    return;
                _isTrialUsed = value;
                RaisePropertyChanged("IsTrialUsed");
                RaisePropertyChanged("CanStartTrial");
            }
        }

        public bool CanStartTrial => !_isTrialUsed;

        public string TrialStatusText
        {
            get => _trialStatusText;
            private set
            {
                _trialStatusText = value;
                RaisePropertyChanged("TrialStatusText");
            }
        }

        public bool HasTrialStatus => !string.IsNullOrEmpty(_trialStatusText);

        public bool IsTrialRunning
        {
            get => _isTrialRunning;
            private set
            {
                _isTrialRunning = value;
                RaisePropertyChanged(nameof(IsTrialRunning));
            }
        }

        public string FreeAfterTrialText
        {
            // The fixed 3 is passed as the format argument, as it is in FreeLead.
            get { return Loc.Get("pro_upgrade_free_after_trial", 3); }
        }

        public string FreeHeadline
        {
            get { return Loc.Get("pro_upgrade_free_headline"); }
        }

        public string FreeLead
        {
            get { return Loc.Get("pro_upgrade_free_lead", 3); }
        }

        public string BuyText
        {
            get => _buyText;
            private set
            {
                _buyText = value;
                RaisePropertyChanged(() => BuyText);
            }
        }

        public string OfferSubText
        {
            get => _offerSubText;
            private set
            {
                _offerSubText = value;
                RaisePropertyChanged(() => OfferSubText);
                // HasOfferSubText has no field of its own, so it is raised here whenever the sub
                // text changes.
                RaisePropertyChanged(() => HasOfferSubText);
            }
        }

        public bool HasOfferSubText => !string.IsNullOrEmpty(_offerSubText);

        #region dialog overrides

        protected override async Task OnLoaded()
        {
            // Read synchronously, so the trial button state is set before any awaited call.
            IsTrialUsed = _licensingService.IsTrialUsed();
            // Neither this call nor ApplyOfferPricing is awaited, so the license query below
            // starts while they are still running.
            _showcase.LoadUsageAsync(_backupRequestsService, _scheduledTransferRequestsService);
            ApplyOfferPricing();

            try
            {
                var info = await _licensingService.GetInfo();
                if (info != null && info.IsTrial)
                {
                    // An expired trial wins over the day count. A null RemainingDays counts as 0,
                    // so both 0 and 1 give the one-day text, while 5 formats the days-left text
                    // with 5.
                    TrialStatusText = info.IsExpired
                        ? Loc.Get("license_trial_expired")
                        : (info.RemainingDays.GetValueOrDefault() <= 1
                            ? Loc.Get("license_trial_one_day_left")
                            : Loc.Get("license_trial_days_left", info.RemainingDays));
                    // True only for a trial that has not expired; non-trial licenses leave it
                    // unchanged.
                    IsTrialRunning = !info.IsExpired;
                    RaisePropertyChanged(nameof(TrialStatusText));
                }
            }
            catch
            {
            }
        }

        private async Task ApplyOfferPricing()
        {
            // Uses the same "upgrade" key as BuyFullLicense. Without an offer it returns early and
            // BuyText keeps its default.
            var offer = await LicensePricing.GetPriceDisplayAsync("upgrade", LicenseTier.Pro, _licensingService);
            if (!offer.HasOffer())
                return;

            // The property updates run through GuiUtils.Invoke because they follow an await.
            GuiUtils.Invoke(() =>
            {
                var money = MoneyFormat.Format(offer.PriceLocal, offer.CurrencyRegion, true);
                BuyText = Loc.Get("pro_upgrade_buy_lifetime_offer_format", money);

                // Without a countdown, OfferSubText stays empty and HasOfferSubText stays false.
                if (!string.IsNullOrWhiteSpace(offer.Countdown))
                {
                    // Rounds up partial days: an end 2.3 days away gives 3 and 0.2 days gives 1. A
                    // past end date is clamped to 0, as is a missing one, and both lead to the
                    // last-day text.
                    var remainingDays = offer.EndsAt.HasValue
                        ? Math.Max(0, (int)Math.Ceiling((offer.EndsAt.Value - DateTimeOffset.UtcNow).TotalDays))
                        : 0;
                    OfferSubText = remainingDays <= 0
                        ? Loc.Get("pro_upgrade_offer_last_day")
                        : Loc.Get("pro_upgrade_offer_sub_format", offer.Countdown, money, offer.RegularListPriceLocal, remainingDays);
                }
            }, true);
        }

        #endregion

        private async void ActivateTrial()
        {
            // Created outside the try so the catch block can close it on failure.
            var busy = new BusyDialogViewModel();
            try
            {
                // Not awaited, so activation proceeds while the busy overlay is up; busy.Close
                // removes it.
                Dialog.Overlay.ShowDialog(busy);
                await _licensingService.ActivateTrial();
                await busy.Close();

                var info = await _licensingService.GetInfo();
                var activated = new TrialActivatedDialogViewModel(info).BuildUp();
                await Dialog.Overlay.ShowDialog(activated.AsTitleDialog());

                // Cleared first so the following CloseDialog is not blocked.
                PreventClose = false;
                await CloseDialog();
            }
            catch (Exception exception)
            {
                await busy.Close();

                // API error code 1001 is treated as an already-used trial. It sets IsTrialUsed,
                // which turns CanStartTrial false, and shows a dedicated dialog instead of the
                // generic error.
                if (exception is DalmeLio.Core.Base.WebApiException webApiException &&
                    webApiException.Code == 1001)
                {
                    IsTrialUsed = true;
                    await Dialog.Overlay.ShowDialog(new TrialAlreadyUsedDialogViewModel().AsTitleDialog());
                }
                else
                {
                    await Dialog.Overlay.ShowDialog(DialogsUtil.ErrorV2(exception, "error_details_title_license_activate", "doh"));
                }
            }
        }

        private void ComparePlans()
        {
            // UseShellExecute lets the OS open the pricing URL in the default browser.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ServiceEndpoints.BaseUrl + "/pricing/") { UseShellExecute = true });
        }

        private void BuyFullLicense()
        {
            LicensePricing.OpenPurchasePage("upgrade");
        }

        /// <summary>
        /// An async void command handler, so every failure is caught inside and shown as an error
        /// dialog.
        /// </summary>
        private async void EnterLicenseKey()
        {
            var busy = new BusyDialogViewModel();
            try
            {
                var dialog = new LicenseKeyPromptDialogViewModel();

                await Dialog.Overlay.ShowDialog(dialog.AsTitleDialog());
                // On cancel it returns before the busy overlay is shown, and the license is left
                // untouched.
                if (!dialog.DialogResult)
                    return;

                Dialog.Overlay.ShowDialog(busy);
                // The key text is passed exactly as entered in the prompt.
                await _licensingService.Activate(dialog.Text);
                await busy.Close();

                var info = await _licensingService.GetInfo();
                var fullDialog = new LicenseActivatedViewModel(info).BuildUp();

                await Dialog.Overlay.ShowDialog(fullDialog.AsTitleDialog());

                PreventClose = false;
                await CloseDialog();
            }
            catch (Exception exception)
            {
                await busy.Close();
                await Dialog.Overlay.ShowDialog(DialogsUtil.ErrorV2(exception, "error_details_title_license_activate", "doh"));
            }
        }
    }
}
