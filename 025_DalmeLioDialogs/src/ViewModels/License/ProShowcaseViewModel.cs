/*
 * Builds the data for a showcase panel: a row of provider logos, four fixed feature tiles, and an
 * optional summary of the user's own storages, backups, scheduled transfers and theme. The
 * constructor fills the provider row and tiles once, from the registered account types and
 * application resources. LoadUsageAsync is called separately. It gathers counts from the two
 * request services, which may be null or may fail, and then assigns all usage properties together
 * inside one GuiUtils.Invoke call. HasUsage switches the panel between the provider row and the
 * usage summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Requests.Services;
using GalaSoft.MvvmLight;
using NeatView.Misc;

namespace DalmeLio.Dialogs.ViewModels.License {
    /// <summary>
    /// Drives the showcase panel: logos of the services the app can talk to, the
    /// feature tiles, and a summary of the user's own storages, backups, transfers
    /// and theme.
    /// </summary>
    public class ProShowcaseViewModel : ViewModelBase {
        private bool _hasUsage;
        private string _usageStoragesText;
        private string _usageExtrasText;
        /// <summary>
        /// Starts as an empty array, so bindings see an empty list rather than null before
        /// LoadUsageAsync runs.
        /// </summary>
        private IReadOnlyList<ImageSource> _usageLogos = new ImageSource[0];
        private IReadOnlyList<ImageSource> _providerLogos;
        private string _moreServicesText;

        // Logo keys for the provider row, used in this order when a matching account type exists.
        private static readonly string[] _padLogoKeys = { "logoDigitalOcean", "logoHerzner", "logoIonos", "logoStrato", "logoNetup", "logoVdsina", "logoLinode", "logoOneDal", "logoContebo" };

        /// <summary>
        /// Returns null for any URI that cannot be parsed or loaded, so callers filter out nulls.
        /// </summary>
        private static ImageSource TryLoadLogo(string uri) {
            try {
                BitmapImage b = new BitmapImage();
                b.BeginInit();
                b.UriSource = new Uri(uri);
                // OnLoad reads the whole image during EndInit, so a bad file throws here inside
                // the try and not later during rendering.
                b.CacheOption = BitmapCacheOption.OnLoad;
                b.EndInit();
                // Freezing makes the bitmap read-only, so it can be handed to the UI thread
                // through GuiUtils.Invoke after being built elsewhere.
                b.Freeze();
                return b;
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// SetProviders must run here because ProviderLogos and MoreServicesText raise no change
        /// notification and are only assigned from SetProviders.
        /// </summary>
        public ProShowcaseViewModel() {
            SetProviders();

            Tiles = new List<ShowcaseTile> {
                new ShowcaseTile("FeatureRun", "MsgShowcaseSchedulingTitle", "MsgShowcaseSchedulingBody"),
                new ShowcaseTile("FeatureCompare", "MsgShowcaseWatchTitle", "MsgShowcaseWatchBody"),
                new ShowcaseTile("FeatureRetain", "MsgShowcaseSyncTitle", "MsgShowcaseSyncBody"),
                new ShowcaseTile("FeatureVerify", "MsgShowcaseSecretsTitle", "MsgShowcaseSecretsBody"),
            };
        }

        private void SetProviders() {
            // Account types are keyed by their localized name, ignoring case. Types that share a
            // name collapse to the first one, and a null localization becomes the empty key, so
            // byName.Count counts distinct names, not types.
            Dictionary<string, Type> byName = (AccountsProvider.Instance?.AccountTypes ?? Enumerable.Empty<Type>())
                .Where(t => typeof(AccountBase).IsAssignableFrom(t))
                .ToList()
                .GroupBy(t => Loc.Get(t.Name) ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            // A logo key is kept only when it equals one of those localized names, ignoring case.
            // It is then dropped if no application resource of that key is an ImageSource. Order
            // follows _padLogoKeys.
            List<ImageSource> ordered = _padLogoKeys
                .Where(byName.ContainsKey)
                .Select(key => Application.Current?.TryFindResource(key) as ImageSource)
                .Where(s => s != null)
                .ToList();
            ProviderLogos = ordered;

            // For example, 12 distinct names with 4 logos shown gives 8, which is passed to the
            // "more services" message. If every name has a logo, the text is null.
            int rest = byName.Count - ordered.Count;
            MoreServicesText = rest > 0 ? Loc.Get("MsgProShowcaseMoreServices", rest) : null;
        }

        public IReadOnlyList<ImageSource> ProviderLogos {
            get { return _providerLogos; }
            private set { _providerLogos = value; }
        }

        public string MoreServicesText {
            get { return _moreServicesText; }
            private set { _moreServicesText = value; }
        }

        public IReadOnlyList<ShowcaseTile> Tiles { get; }

        /// <summary>
        /// Looked up on every read, so it is not cached like the tile texts.
        /// </summary>
        public string AlsoText { get { return Loc.Get("MsgProShowcaseAlso"); } }

        /// <summary>When set, the panel shows the user's own setup instead of the provider row.</summary>
        public bool HasUsage {
            get { return _hasUsage; }
            private set {
                _hasUsage = value;
                RaisePropertyChanged(() => HasUsage);
                RaisePropertyChanged(() => ShowProviderRow);
            }
        }

        /// <summary>
        /// Always the inverse of HasUsage. For that reason the HasUsage setter also raises a change
        /// for this property.
        /// </summary>
        public bool ShowProviderRow { get { return !HasUsage; } }

        public IReadOnlyList<ImageSource> UsageLogos {
            get { return _usageLogos; }
            private set {
                _usageLogos = value;
                RaisePropertyChanged(() => UsageLogos);
            }
        }

        public string UsageStoragesText {
            get { return _usageStoragesText; }
            private set {
                _usageStoragesText = value;
                RaisePropertyChanged(() => UsageStoragesText);
                RaisePropertyChanged(() => HasUsageStorages);
            }
        }

        /// <summary>
        /// Derived from the backing field. The UsageStoragesText setter raises its change so the
        /// visibility binding updates.
        /// </summary>
        public bool HasUsageStorages { get { return !string.IsNullOrEmpty(_usageStoragesText); } }

        public string UsageExtrasText {
            get { return _usageExtrasText; }
            private set {
                _usageExtrasText = value;
                RaisePropertyChanged(() => UsageExtrasText);
                RaisePropertyChanged(() => HasUsageExtras);
            }
        }

        public bool HasUsageExtras { get { return !string.IsNullOrEmpty(_usageExtrasText); } }

        /// <summary>Loads the user's own accounts, backup and scheduled transfer listing, then lands
        /// the result in one go. <paramref name="backups"/> / <paramref name="transfers"/> may be
        /// null; the panel keeps working without them.</summary>
        public async Task LoadUsageAsync(IBackupRequestsService backups, IScheduledTransferRequestsService transfers) {
            // A missing provider or account list gives an empty list, so everything below works on
            // zero accounts.
            List<AccountBase> all = AccountsProvider.Instance?.Accounts?.ToList() ?? new List<AccountBase>();
            List<AccountBase> kept = FreePlan.Removed(all, FreePlan.DefaultKept(all).Select(a => a.ID));
            // Puts accounts that are not free connections first and free connections after them.
            // Each group keeps its original order, and this order drives both the storage names
            // and the logos.
            List<AccountBase> own = kept.Where(a => !FreePlan.IsFreeConnection(a)).Concat(kept.Where(FreePlan.IsFreeConnection)).ToList();
            // A null service, a null result list or any exception from GetAll all count as 0, so
            // the summary never fails because of one service.
            int backupCount = await Count(async () => backups == null ? 0 : ((await backups.GetAll())?.Count ?? 0));
            int transferCount = await Count(async () => transfers == null ? 0 : ((await transfers.GetAll())?.Count ?? 0));
            string theme = AppSkin.Current.Skin;
            // A theme is reported only when it is non-empty and not a base skin.
            string customTheme = !string.IsNullOrEmpty(theme) && !AppSkin.Current.IsBase(theme) ? theme : null;

            List<string> counts = new List<string>();
            // A count of 1 uses the singular message without an argument. Larger counts use the
            // plural message with the number, and 0 adds nothing.
            if (backupCount > 0) counts.Add(backupCount == 1 ? Loc.Get("MsgProShowcaseUsageBackup") : Loc.Get("MsgProShowcaseUsageBackups", backupCount));
            if (transferCount > 0) counts.Add(transferCount == 1 ? Loc.Get("MsgProShowcaseUsageTransfer") : Loc.Get("MsgProShowcaseUsageTransfers", transferCount));
            if (customTheme != null) counts.Add(Loc.Get("MsgProShowcaseUsageTheme", customTheme));
            string storages = own.Count > 0 ? JoinServiceNames(own.Select(a => a.Title).ToList()) : null;
            // At most five distinct provider logo paths are tried, a null path included. Logos
            // that fail to load are dropped, so fewer than five may show.
            List<ImageSource> logos = own.Select(a => a?.SmallLogoResourcePath).Distinct().Take(5).Select(TryLoadLogo).Where(s => s != null).ToList();

            // All four properties are assigned inside one invoke, so the panel switches from the
            // provider row to the usage view with its content already in place.
            GuiUtils.Invoke(() => {
                HasUsage = counts.Count > 0;
                UsageLogos = logos;
                UsageStoragesText = storages != null ? Loc.Get("MsgProShowcaseUsageStorages", storages) : null;
                UsageExtrasText = counts.Count > 0 ? string.Join(" · ", counts) : null;
            }, true);
        }

        /// <summary>
        /// Up to three names are all joined. With more, the number shown is chosen so the remainder
        /// is never 1. For 4 names, 2 are shown and 2 remain. For 5 names, 3 are shown and 2
        /// remain. For 10 names, 3 are shown and 7 remain.
        /// </summary>
        internal static string JoinServiceNames(IReadOnlyList<string> names) {
            if (names.Count <= 3) {
                return string.Join(StringResolver.Lookup(-121467688), names.Select(TrimName));
            }
            // With exactly four names, showing three would leave a remainder of one, so only two
            // are shown.
            int shown = names.Count - 3 == 1 ? 2 : 3;
            string joined = string.Join(StringResolver.Lookup(-121467688), names.Take(shown).Select(TrimName));
            return Loc.Get(StringResolver.Lookup(-121459126), joined, names.Count - shown);
        }

        /// <summary>
        /// Names longer than 28 characters keep their first 27 characters. Trailing spaces, dashes,
        /// commas and opening parentheses are then stripped and an ellipsis is added, so the result
        /// is at most 28 characters. Null or empty input is returned unchanged.
        /// </summary>
        internal static string TrimName(string named) {
            return string.IsNullOrEmpty(named) || named.Length <= 28 ? named : named.Substring(0, 27).TrimEnd(' ', '-', ',', '(') + "…";
        }

        /// <summary>
        /// Turns any failure of the query into 0.
        /// </summary>
        private static async Task<int> Count(Func<Task<int>> q) {
            try { return await q(); } catch (Exception) { return 0; }
        }
    }

    /// <summary>
    /// Resolves its icon resource and localized texts once, when it is constructed. The icon is
    /// null when there is no current application or no resource with that key.
    /// </summary>
    public class ShowcaseTile {
        private readonly object _icon;
        private readonly string _title;
        private readonly string _body;

        public ShowcaseTile(string iconKey, string titleKey, string bodyKey) {
            _icon = Application.Current?.TryFindResource(iconKey);
            _title = Loc.Get(titleKey);
            _body = Loc.Get(bodyKey);
        }

        public object Icon { get { return _icon; } }
        public string Title { get { return _title; } }
        public string Body { get { return _body; } }
    }
}
