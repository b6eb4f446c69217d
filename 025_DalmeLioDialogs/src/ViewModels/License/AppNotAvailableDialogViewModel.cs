/*
 * Presents a dialog saying an app needs a higher license tier and offers ways to get it. When the
 * dialog loads, it looks up pricing for the app and required tier, and registers itself with the
 * root dialog only if an offer is available. The title and body name the required plan. Two
 * commands either open the license upgrade dialog or open the purchase page in the browser, and
 * both then close this dialog with a true result.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Views.License;
using DalmeLio.Models.License;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DalmeLio.Dialogs.ViewModels.License
{
    public class AppNotAvailableDialogViewModel : DialogViewModel<AppNotAvailableDialog>
    {
        public AppNotAvailableDialogViewModel() : base() { }

        /// <summary>
        /// These fields are readonly, so the name, icon and tier stay fixed for the dialog's
        /// lifetime; the parameterless constructor leaves them null or at their default values.
        /// </summary>
        public AppNotAvailableDialogViewModel(string appName, ImageSource appIcon, LicenseTier requiredTier)
        {
            this.appName = appName;
            this.appIcon = appIcon;
            this.requiredTier = requiredTier;
        }

        /// <summary>
        /// This is assigned from outside after construction, and OnLoaded passes whatever it holds
        /// to the pricing lookup, so it should be set before the dialog loads.
        /// </summary>
        public ILicensingService LicensingService { get; set; }

        private readonly LicenseTier requiredTier;
        private string offerText;
        private string offerSubText;
        private readonly string appName;
        private readonly ImageSource appIcon;

        public string OfferText
        {
            get => offerText;
            set
            {
                // Skipping equal values avoids raising a change notification that would make
                // bindings refresh for nothing.
                if (value == offerText) return;
                offerText = value;
                RaisePropertyChanged(nameof(OfferText));
            }
        }

        public string OfferSubText
        {
            get => offerSubText;
            set
            {
                if (value == offerSubText) return;
                offerSubText = value;
                RaisePropertyChanged(nameof(OfferSubText));
            }
        }

        protected override async Task OnLoaded()
        {
            var response = await LicensePricing.GetPriceDisplayAsync(AppName, requiredTier, LicensingService);
            // If the root dialog lookup returns null, the null-conditional call skips registration
            // without failing.
            if (response.IsOfferAvailable())
                GuiUtils.Invoke(() => GetRootDialog()?.AddDialog(this));
        }
        /// <summary>
        /// Any tier other than Pro is shown as the Core plan name, so a Core requirement, or any
        /// other value, reads as Core here.
        /// </summary>
        public override string Title => Loc.Get("dlg_appissue_unavailable_title", requiredTier == LicenseTier.Pro ? Loc.Plan(LicenseTier.Pro) : Loc.Plan(LicenseTier.Core));
        public override object Icon => FlatIcon.Get("ic_lock");


        // ── App details ──────────────────────────────────────────────────────────

        /// <summary>Product name.</summary>
        public string AppName => appName;

        /// <summary>App icon bitmap.</summary>
        public System.Windows.Media.ImageSource AppIcon => appIcon;

        /// <summary>Body line with the trial length.</summary>
        public string TrialAvailableText => Loc.Get("dlg_appissue_unavailable_trial", ServiceEndpoints.TrialDays);

        /// <summary>Body line naming the app and the required plan.</summary>
        public string BodyText
        {
            get
            {
                // This uses the same Pro-or-Core mapping as Title, so both texts always name the
                // same plan.
                string tierName = (requiredTier == LicenseTier.Pro)
                    ? Loc.Plan(LicenseTier.Pro)
                    : Loc.Plan(LicenseTier.Core);
                return Loc.Get("dlg_appissue_unavailable_body", AppName, tierName);
            }
        }

        public ICommand UpgradeNowCommand
        {
            // Each read of this property builds a new command instance.
            get { return new DelegateCommand(() => ShowUpgradeDialog()); }
        }

        public ICommand OpenPurchaseCommand => new DelegateCommand(() => OpenPurchasePage());

        private void OpenPurchasePage()
        {
            // Shell execution hands the URL to the system's default browser, and the dialog closes
            // afterwards with a true result.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ServiceEndpoints.BaseUrl + "/purchase/create") { UseShellExecute = true });
            CloseDialog(result: true);
        }

        /// <summary>
        /// Opens the license upgrade dialog, then closes this one.
        /// </summary>
        private void ShowUpgradeDialog()
        {
            // The upgrade dialog is requested first and this dialog is closed afterwards, with a
            // true result.
            GuiUtils.GetRootDialog(Application.Current).ShowDialog(
                new LicenseUpgradeDialogViewModel().BuildUp().AsTitleDialog());
            CloseDialog(result: true);
        }
    }
}
