/*
 * A dialog view model that tells the user a feature or license tier is outside their current plan
 * and offers ways to upgrade. The optional required tier and feature given at construction drive
 * Title and BodyText through localized strings, with fallbacks when either is missing. When the
 * dialog loads, it passes the tier, the feature name and LicensingService to LicensePricing and
 * publishes any offer text. Both commands start an upgrade path, then close this dialog with a
 * true result.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Models.License;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.License
{
    public class NotAvailableInThisPlanDialogViewModel : DialogViewModel<Views.License.NotAvailableInThisPlanDialog>
    {
        /// <summary>
        /// Both are nullable, so the parameterless constructor leaves them null and Title and
        /// BodyText fall back to their generic texts.
        /// </summary>
        private readonly LicenseTier? _requiredTier;
        private readonly LicenseFeature? _feature;

        public NotAvailableInThisPlanDialogViewModel()
        {
        }

        /// <summary>
        /// For example, passing only Expert gives the Expert body text without a feature name.
        /// </summary>
        public NotAvailableInThisPlanDialogViewModel(LicenseTier requiredTier, LicenseFeature? feature = null)
        {
            _requiredTier = requiredTier;
            _feature = feature;
        }

        /// <summary>
        /// Neither constructor sets this; OnLoaded hands it unchanged to the pricing lookup.
        /// </summary>
        public ILicensingService LicensingService { get; set; }
        
        private string _offerText;
        public string OfferText
        {
            get => _offerText;
            set
            {
                // Change is raised only when the string actually differs, so bindings are not
                // refreshed for an equal value.
                if (value != _offerText)
                {
                    _offerText = value;
                    RaisePropertyChanged("OfferText");
                }
            }
        }

        private string _offerSubText;
        public string OfferSubText
        {
            get => _offerSubText;
            set
            {
                if (value != _offerSubText)
                {
                    _offerSubText = value;
                    RaisePropertyChanged("OfferSubText");
                }
            }
        }
        
        /// <summary>
        /// The feature goes to the lookup as its enum member name, or null when no feature was
        /// given.
        /// </summary>
        protected override async Task OnLoaded()
        {
            var result = await LicensePricing.GetPriceDisplayAsync(_feature?.ToString(), _requiredTier, LicensingService);
            // With no offer text, OfferText keeps its current value; OfferSubText is not assigned
            // anywhere here.
            if (result.GetOfferText() != null)
            {
                // The assignment goes through GuiUtils.Invoke, and GetOfferText is called again
                // inside the lambda.
                GuiUtils.Invoke(() => OfferText = result.GetOfferText(), true);
            }
        }

        public override string Title
        {
            get
            {
                // The tier is passed as a fixed uppercase argument, not as a localized name.
                if (_requiredTier == LicenseTier.Pro)
                    return Loc.Get("INS_UPGRADE_TO", "PRO");
                if (_requiredTier == LicenseTier.Expert)
                    return Loc.Get("INS_UPGRADE_TO", "EXPERT");

                return Loc.Get("INS_UPGRADE_REQUIRED");
            }
        }

        public override object Icon => FlatIcon.Get("issarrow");

        public string TrialAvailableText
        {
            get
            {
                // The trial length comes from ServiceEndpoints.TrialDays.
                return Loc.Get("INS_TRIAL_AVAILABLE", ServiceEndpoints.TrialDays);
            }
        }

        public string BodyText
        {
            get
            {
                // For example, Pro with DarkMode uses INS_FEATURE_REQUIRES_UPGRADE with the dark
                // mode name and PRO. Pro with no feature, or with a feature not in the switch,
                // uses INS_UPGRADE_TO_UNLOCK_FEATURES with PRO.
                var featureName = GetFeatureDisplayName();

                if (_requiredTier == LicenseTier.Pro)
                {
                    return featureName != null
                        ? Loc.Get("INS_FEATURE_REQUIRES_UPGRADE", featureName, "PRO")
                        : Loc.Get("INS_UPGRADE_TO_UNLOCK_FEATURES", "PRO");
                }
                if (_requiredTier == LicenseTier.Expert)
                {
                    return featureName != null
                        ? Loc.Get("INS_FEATURE_REQUIRES_UPGRADE", featureName, "EXPERT")
                        : Loc.Get("INS_UPGRADE_TO_UNLOCK_FEATURES", "EXPERT");
                }

                // Reached when the tier is null or any value other than Pro or Expert.
                return Loc.Get("INS_UPGRADE_TO_ACCESS_FEATURES");
            }
        }

        public ICommand UpgradeNowCommand
        {
            get
            {
                // Each read of the property builds a new command instance.
                return new DelegateCommand(() =>
                {
                    // The upgrade dialog is shown on the application's root dialog, and this
                    // dialog closes only after ShowDialog returns.
                    GuiUtils.GetRootDialog(Application.Current).ShowDialog(
                        new LicenseUpgradeDialogViewModel().BuildUp().AsTitleDialog());

                    CloseDialog(true);
                });
            }
        }
        
        public ICommand OpenPurchaseCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // UseShellExecute lets the URL open in the system's default handler, since a
                    // URL is not an executable.
                    Process.Start(new ProcessStartInfo(ServiceEndpoints.BaseUrl + "/#prices") { UseShellExecute = true });

                    CloseDialog(true);
                });
            }
        }

        private string GetFeatureDisplayName()
        {
            // Features not listed below also return null, so BodyText treats them the same as
            // having no feature.
            if (_feature == null) return null;
            switch (_feature.Value)
            {
                case LicenseFeature.MultipleConnections: return Loc.Get("INS_FEATURE_MULTIPLE_CONNECTIONS");
                case LicenseFeature.BlowfishEncryption: return Loc.Get("INS_FEATURE_BLOWFISH_ENCRYPTION");
                case LicenseFeature.CustomColors: return Loc.Get("INS_FEATURE_CUSTOM_COLORS");
                case LicenseFeature.CommandHistory: return Loc.Get("INS_FEATURE_COMMAND_HISTORY");
                case LicenseFeature.UnlimitedFavorites: return Loc.Get("INS_FEATURE_UNLIMITED_FAVORITES");
                // Some cases reuse keys shared with other screens, such as the command editor
                // title.
                case LicenseFeature.ContextMenuCommandsEditor: return Loc.Get("INS_COMMAND_EDITOR_TITLE");
                case LicenseFeature.ProxyConfiguration: return Loc.Get("INS_FEATURE_PROXY_CONFIGURATION");
                case LicenseFeature.ProxyEncryption: return Loc.Get("INS_FEATURE_PROXY_ENCRYPTION");
                case LicenseFeature.ChangeWindowColor: return Loc.Get("INS_ACTIVE_WINDOW_COLOR");
                case LicenseFeature.DarkMode: return Loc.Get("INS_DARK_MODE");
                case LicenseFeature.MultiLoginTab: return Loc.Get("INS_LICENSE_FEATURE_PRO_MULTILOGIN");
                case LicenseFeature.DirectoryMirror: return Loc.Get("INS_LICENSE_FEATURE_PRO_DIRMIRROR");
                case LicenseFeature.BatchRename: return Loc.Get("INS_LICENSE_FEATURE_EXPERT_BATCH_RENAME");
                case LicenseFeature.AdvancedConnectionMonitoring: return Loc.Get("INS_LICENSE_FEATURE_EXPERT_ADVANCED_CONNECTIONS");
                case LicenseFeature.VideoPreviews: return Loc.Get("INS_LICENSE_FEATURE_EXPERT_VIDEO_PREVIEWS");
                case LicenseFeature.SshKeyAuthentication: return Loc.Get("INS_LICENSE_FEATURE_EXPERT_SSH_KEYS");
                default: return null;
            }
        }
    }
}
