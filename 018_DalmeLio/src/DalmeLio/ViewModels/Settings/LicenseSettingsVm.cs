/*
 * Settings page model that shows the current license and lets the user enter a key, deactivate,
 * copy the key or open the purchase page. OnLoaded calls RefreshInfo, which fetches a LicenseInfo
 * from the licensing service into a cached field and raises change notifications for the
 * properties derived from it. Every display property reads that cached Info, and null stands for
 * no license. Both license commands run the same sequence: a prompt or confirmation, then a busy
 * overlay while the service call runs, then a success or error dialog. LicensingService must be
 * assigned before load, because RefreshInfo and the commands dereference it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Core.Base;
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
using Views;

namespace DalmeLio.ViewModels.Settings
{
    public class LicenseSettingsVm : SettingsPageDialogViewModel<LicenseSettingsView, SettingsLicense>
    {
        /// <summary>
        /// Backing field for LicensingService.
        /// </summary>
        ILicensingService fgl;
        /// <summary>
        /// Last info fetched by RefreshInfo; it stays null until the first refresh completes.
        /// </summary>
        LicenseInfo fgm;

        public LicenseSettingsVm()
        {
        }

        public ILicensingService LicensingService
        {
            get => fgl;
            set => fgl = value;
        }

        public override string Title => Loc.Get("LICENSE");

        public override object Icon => FlatIcon.Get("license");

        LicenseInfo Info
        {
            get => fgm;
            set => fgm = value;
        }

        /// <summary>
        /// Each read of this property builds a new DelegateCommand, so it keeps no state between
        /// runs.
        /// </summary>
        public ICommand EnterLicenseKeyCommand => new DelegateCommand(async () =>
        {
            var dialog = new LicenseKeyPromptDialogViewModel();

            await Dialog.Overlay.ShowDialog(new TitledDialogViewModel(dialog, false));

            if (dialog.DialogResult)
            {
                var busyDialog = new BusyDialogViewModel();

                try
                {
                    // The task is not awaited, so activation runs while the busy overlay is open;
                    // busyDialog.Close dismisses it later.
                    Dialog.Overlay.ShowDialog(busyDialog);

                    // Activation comes first, then the refresh, so the page and the success dialog
                    // both show the newly activated license.
                    await LicensingService.Activate(dialog.Text);
                    await RefreshInfo();
                    await busyDialog.Close();
                    await Dialog.Overlay.ShowDialog(new LicenseActivatedViewModel(await LicensingService.GetInfo()).BuildUp().AsTitleDialog());
                }
                catch (Exception ex)
                {
                    await busyDialog.Close();

                    var msg = ex.GetMsg();

                    await Dialog.Overlay.ShowDialog(DialogsUtil.Error(msg, "INVALID_LICENSE", "PLEASE_TRY_ANOTHER_KEY"));
                }
            }
        });

        public ICommand DeactivateCommand => new DelegateCommand(async () =>
        {
            var dialog = new TextMessageDialogViewModel(Loc.Get("CONFIRM_LICENSE_DEACTIVATION"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

            await Dialog.Overlay.ShowDialog(dialog);

            // Only an explicit Yes deactivates; any other result leaves the license untouched.
            if (dialog.Result == MessageBoxResult.Yes)
            {
                var busyDialog = new BusyDialogViewModel();

                try
                {
                    Dialog.Overlay.ShowDialog(busyDialog);

                    await LicensingService.DeactivateCurrentLicense();
                    // Unlike activation, the busy overlay closes before the refresh here.
                    await busyDialog.Close();
                    await RefreshInfo();
                    await Dialog.Overlay.ShowDialog(DialogsUtil.Information(Loc.Get("LICENSE_DEACTIVATED")));
                }
                catch (Exception ex)
                {
                    await busyDialog.Close();

                    var msg = ex.GetMsg();

                    await Dialog.Overlay.ShowDialog(DialogsUtil.Error(msg, "INVALID_LICENSE", "DEACTIVATION_FAILED_YOU_MAY_TRY_FORCE_DEACTIVATION"));
                }
            }
        });

        public bool IsTrialLicense => Info?.IsTrial ?? false;

        /// <summary>
        /// A license counts as full when Tier is non-empty, whatever IsTrial says.
        /// </summary>
        public bool IsFullLicense => !string.IsNullOrEmpty(Info?.Tier);

        public bool HasLicense => Info != null;

        public string Key => Info?.Key;

        public string LicensedTo => Info?.LicensedTo;

        public int? RemainingDays => Info?.RemainingDays;

        public string Tier => Info?.Tier;

        public string Type => Info?.Type;

        public DateTime? FreeUpdatesUntil => Info?.FreeUpdatesUntil;

        string TierDisplay
        {
            get
            {
                var tier = Tier;
                // The tier is lowercased first because ToTitleCase leaves all-caps words
                // unchanged; for example, "PRO" becomes "Pro" and "business plus" becomes
                // "Business Plus".
                return string.IsNullOrEmpty(tier)
                    ? null
                    : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(tier.ToLowerInvariant());
            }
        }

        public string TypeDisplay
        {
            get
            {
                var type = Type;

                if (string.IsNullOrEmpty(type))
                    return null;

                // The known type codes are matched case-insensitively and localized; any other
                // non-empty type is shown as stored.
                if (type.Equals("forever", StringComparison.OrdinalIgnoreCase))
                    return Loc.Get("UNLIMITED_LICENSE");

                if (type.Equals("sub", StringComparison.OrdinalIgnoreCase))
                    return Loc.Get("SUBSCRIPTION");

                return type;
            }
        }

        public bool HasType => !string.IsNullOrEmpty(TypeDisplay);

        public bool HasFreeUpdates => Info?.FreeUpdatesUntil.HasValue ?? false;

        /// <summary>
        /// Null when there is no info or no free-updates date.
        /// </summary>
        public string FreeUpdatesUntilText => Info?.FreeUpdatesUntil?.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);

        public ICommand CopyKeyToClipboardCommand => new DelegateCommand(() => Clipboard.SetText(Key));

        public ICommand PurchaseCommand => new DelegateCommand(() =>
        {
            Process.Start(new ProcessStartInfo(ServiceEndpoints.BaseUrl + "/purchase?source=desktop") { UseShellExecute = true });
        });

        /// <summary>
        /// Trial users also count as unlicensed, because this is just the negation of
        /// IsFullLicense.
        /// </summary>
        public bool IsUnlicensed => !IsFullLicense;

        bool IsTrialActive
        {
            get
            {
                var info = Info;
                return info != null && info.IsTrial && !info.IsExpired;
            }
        }

        bool IsTrialFinished
        {
            get
            {
                var info = Info;
                return info != null && info.IsTrial && info.IsExpired;
            }
        }

        public string PlanHeader
        {
            get
            {
                // The checks run in priority order: full license, active trial, finished trial,
                // then free. For example, Tier "pro" gives the brand name followed by " Pro".
                if (IsFullLicense)
                    return ServiceEndpoints.BrandName + " " + TierDisplay;

                if (IsTrialActive)
                    return Loc.Get("TRIAL_VERSION", ServiceEndpoints.BrandName);

                if (IsTrialFinished)
                    return Loc.Get("TRIAL_ENDED");

                return Loc.Get("FREE_VERSION", ServiceEndpoints.BrandName);
            }
        }

        public string PlanStatusText
        {
            get
            {
                if (IsFullLicense)
                    return Loc.Get("ACTIVATED_SUCCESSFULLY");

                if (IsTrialActive)
                    return TrialRemainingText;

                if (IsTrialFinished)
                    return Loc.Get("THIS_EVALUATION_VERSION_IS_OVER");

                // The value 3 is passed as a format argument to the localized text.
                return Loc.Get("GET_MORE_CONNECTIONS_TRANSFERS_BROWSER_TABS_URL_IMPORTS_AND_API_KEYS", 3);
            }
        }

        public string TrialRemainingText
        {
            get
            {
                if (Info == null)
                    return null;

                if (Info.IsExpired)
                    return Loc.Get("ENDED_LOWERCASE");

                // A missing day count is treated as 0. Counts above 1 use the plural text with the
                // number (5 gives the DAYS text with 5), while 1, 0 or negative fall through to
                // the singular DAY text with no number.
                var remainingDays = Info.RemainingDays.GetValueOrDefault();

                if (remainingDays > 1)
                    return Loc.Get("DAYS", remainingDays);

                return Loc.Get("DAY");
            }
        }

        public bool IsTrialExtended => Info?.IsExtendedTrial ?? false;

        public string ExtendAlreadyText => Loc.Get("ALREADY_CLAIMED", ServiceEndpoints.TrialExtensionDays);

        protected override async Task OnLoaded()
        {
            await RefreshInfo();
        }

        /// <summary>
        /// Info has no change notification of its own, so every public property derived from it is
        /// raised here. A new property that reads Info must be added to this list, or the view
        /// keeps its old value.
        /// </summary>
        async Task RefreshInfo()
        {
            Info = await LicensingService.GetInfo();

            RaisePropertyChanged(() => IsTrialLicense);
            RaisePropertyChanged(() => IsFullLicense);
            RaisePropertyChanged(() => HasLicense);
            RaisePropertyChanged(() => Key);
            RaisePropertyChanged(() => Tier);
            RaisePropertyChanged(() => Type);
            RaisePropertyChanged(() => TypeDisplay);
            RaisePropertyChanged(() => HasType);
            RaisePropertyChanged(() => LicensedTo);
            RaisePropertyChanged(() => RemainingDays);
            RaisePropertyChanged(() => FreeUpdatesUntil);
            RaisePropertyChanged(() => HasFreeUpdates);
            RaisePropertyChanged(() => FreeUpdatesUntilText);
            RaisePropertyChanged(() => TrialRemainingText);
            RaisePropertyChanged(() => IsTrialExtended);
            RaisePropertyChanged(() => IsUnlicensed);
            RaisePropertyChanged(() => PlanHeader);
            RaisePropertyChanged(() => PlanStatusText);
        }
    }
}
