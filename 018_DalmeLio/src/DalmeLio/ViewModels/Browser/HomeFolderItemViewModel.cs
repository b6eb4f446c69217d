/*
 * Acts as the root "home" node of a cloud browser, listing pinned special items (backup, scheduled
 * transfer, recent files, favorites) and then one root folder per account. Two instances work
 * together: the main one (fromTreeView false) holds a child copy built with fromTreeView true,
 * which has no subfolders and only supplies a tree-view toolbar toggle for the home section.
 * Pinned items and the child are created lazily and cached in fields, so repeated GetContent calls
 * return the same objects, and IsPinnedItem's reference checks depend on that. OnBuiltUp
 * subscribes to trigger notifications and settings changes, and OnBrowserClose removes them.
 * Settings changes and license activation both lead to RefreshView on the UI thread.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.BackupSync.ViewModels.FolderNotifications;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Browser.Notifications;
using DalmeLio.Browser.Settings;
using DalmeLio.BrowserApi;
using DalmeLio.Core;
using DalmeLio.Core.Base;
using DalmeLio.Core.Interfaces;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.ViewModels.FileInfo;
using DalmeLio.Dialogs.ViewModels.RecentFiles;
using DalmeLio.ViewModels.Dashboard;
using DalmeLio.Requests.Notifications;
using DalmeLio.Core.Misc;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System.Windows.Media.Effects;
using DalmeLio.Browser.Dialogs;
using DalmeLio.Models.License;
using DalmeLio.Dialogs.ViewModels.License;

namespace DalmeLio.ViewModels.Browser
{
    public sealed class HomeFolderItemViewModel : BrowserItemViewModel, IBuildUpInitialize
    {
        private readonly CloudBrowserViewModel cloudBrowser;
        /// <summary>
        /// Chooses the role of this instance: false for the main home node, true for the child copy
        /// that lives in the tree view.
        /// </summary>
        private readonly bool fromTreeView;

        private BackupBrowserItemVm backupItem;
        private FolderNotificationBrowserItemVm folderNotificationItem;
        private ScheduledTransferBrowserItemVm scheduledTransferItem;
        private RecentFilesBrowserItemViewModel recentFilesItem;
        private FavoritesItemViewModel favoritesItem;
        /// <summary>
        /// The tree-view copy of this node, created once by GetContent on the main instance only.
        /// </summary>
        private HomeFolderItemViewModel childHomeItem;
        private DashboardViewModel dashboard;
        /// <summary>
        /// Cached toolbar array; homeMenuItem is its single entry, kept so RefreshToolbar can
        /// update it in place.
        /// </summary>
        private MenuItem[] toolbarItems;
        private MenuItem homeMenuItem;

        /// <summary>
        /// TriggerService, LicensingService and SettingsService are read without null checks, so
        /// they must be assigned before any member that uses them runs.
        /// </summary>
        public HomeFolderItemViewModel(CloudBrowserViewModel browserViewModel, bool isItemFromTreeView = false)
        {
            cloudBrowser = browserViewModel;
            fromTreeView = isItemFromTreeView;

            // A placeholder directory entry with the fixed ID "home", because this node has no
            // real storage entry behind it.
            Model = new DummyFileEntry
            {
                Name = "home",
                FullName = "home",
                ID = "home",
                IsDirectory = true,
                Type = StorageEntryType.File,
            };

            IsExpanded = true;
        }

        DelegateCommand CreateAddStorageCommand()
        {
            return new DelegateCommand(OpenAddStorageDialog);
        }

        public ITriggerService TriggerService { get; set; }

        public ILicensingService LicensingService { get; set; }

        public ISettingsService SettingsService { get; set; }

        public override string Name => Loc.Get("home");
        public override bool CanCreateSubFolder => false;
        public override bool CanBeDeleted => false;
        public override bool CanUploadFileInto => false;
        public override bool CanTransferInto => false;
        public override bool CanBeTransferred => false;
        public override bool CanBeSharedAsLink => false;
        public override bool IsTopLevelTreeItem => true;

        /// <summary>
        /// Returns null for the main instance or when nothing is pinned. Otherwise it builds a
        /// one-item array once and reuses it, and homeMenuItem is captured inside the initializer.
        /// </summary>
        public override IEnumerable<MenuItem> TreeViewToolbar
        {
            get
            {
                if (!fromTreeView || !HasPinnedItems())
                    return null;

                return toolbarItems ??= new[]
                {
                    homeMenuItem = MenuItemFactory.Create(
                        GetHeaderText(),
                        new DelegateCommand(ToggleHomeSection),
                        GetHeaderIcon())
                };
            }
        }

        /// <summary>
        /// Keeps the toggle showing while the section is collapsed and pinned items exist, so the
        /// user can expand it again.
        /// </summary>
        public override bool KeepTreeViewToolbarVisible => fromTreeView && !IsHomeSectionExpanded() && HasPinnedItems();

        private bool IsHomeSectionExpanded()
        {
            return SettingsService.GetSettings<SettingsBrowser>().IsHomeSectionExpanded;
        }

        private string GetHeaderText()
        {
            return Loc.Get(IsHomeSectionExpanded() ? "expanded" : "CollapsedTab");
        }

        private object GetHeaderIcon()
        {
            return FlatIcon.Get(IsHomeSectionExpanded() ? "chevronDown12" : "chevronRight12")?.Resize(16, 16);
        }

        /// <summary>
        /// Only flips the setting; the view updates later through OnSettingsPropertyChanged when
        /// the settings object raises PropertyChanged for this property.
        /// </summary>
        private void ToggleHomeSection()
        {
            SettingsBrowser settings = SettingsService.GetSettings<SettingsBrowser>();

            settings.IsHomeSectionExpanded = !settings.IsHomeSectionExpanded;
        }

        /// <summary>
        /// Favorites count whether or not split view is on, but the other three count only in split
        /// view, matching what GetContent adds. Example: favorites off, backup pinned, split view
        /// off gives false.
        /// </summary>
        private bool HasPinnedItems()
        {
            SettingsBrowser settings = SettingsService.GetSettings<SettingsBrowser>();

            if (settings.IsFavoritesItemPinned)
                return true;

            if (!cloudBrowser.EnableSplitView)
                return false;

            return settings.IsBackupItemPinned
                   || settings.IsScheduledTransferItemPinned
                   || settings.IsRecentFilesItemPinned;
        }

        /// <summary>
        /// Updates the cached menu item's header and icon in place. It then raises both properties
        /// so bindings re-read them, because the toolbar may switch between null and the array.
        /// </summary>
        private void RefreshToolbar()
        {
            if (homeMenuItem != null)
            {
                homeMenuItem.Header = GetHeaderText();
                homeMenuItem.Icon = GetHeaderIcon();
            }

            RaisePropertyChanged(() => TreeViewToolbar);
            RaisePropertyChanged(() => KeepTreeViewToolbarVisible);
        }

        /// <summary>
        /// Builds new menu items and commands on every call; the feedback header has any "..."
        /// removed.
        /// </summary>
        public override IEnumerable<MenuItem> GetBrowserContextMenuItems()
        {
            return new[]
            {
                new MenuItem()
                {
                    Header = Loc.Get("ReportMissingFeature"),
                    Command = new DelegateCommand(() => OpenBrowser("https://www.vendor.example/support/feature-request"))
                },
                new MenuItem()
                {
                    Header = Loc.Get("RequestSupport"),
                    Command = new DelegateCommand(() => OpenBrowser("https://www.vendor.example/support/"))
                },
                new Separator(),
                new MenuItem()
                {
                    Header = Loc.Get("SendFeedback").Replace("...", ""),
                    Command = new DelegateCommand(() =>
                    {
                        TriggerService.Push(
                            new OpenDialogNotification()
                            {
                                BrowserVm = cloudBrowser,
                                Dialog = ContainerExtensions.BuildUp(new SendFeedbackDialogViewModel(), false)
                            });
                    })
                },
                new Separator(),
                new MenuItem()
                {
                    Header = Loc.Get("menu_account"),
                    Command = new DelegateCommand(() => OpenBrowser("https://www.vendor.example/account/")),
                    Icon = "UserDetailIcon.xaml".ToIcon()
                },
                new MenuItem()
                {
                    Header = Loc.Get("certified_by_pcmag".ToDot('.')),
                    Command = new DelegateCommand(() => OpenBrowser("https://banner.example/uwp/app/banner"))
                }
            };
        }

        protected override object GetFolderIcon()
        {
            return FlatIcon.Get("cloudBrowser12");
        }

        public override bool HasSubFolders => !fromTreeView;

        /// <summary>
        /// Fills the list in a fixed order: the child home item (main instance only), then the
        /// pinned split-view items, then favorites, then account root folders sorted by OrderIndex.
        /// Cached items are reused, but account root items are created fresh on each call.
        /// </summary>
        public override Task<ObservableCollection<BrowserItemViewModel>> GetContent(bool refresh = false)
        {
            var items = new ObservableCollection<BrowserItemViewModel>();

            if (!fromTreeView)
                items.Add(childHomeItem ??= new HomeFolderItemViewModel(cloudBrowser, true).BuildUp());

            SettingsBrowser settings = SettingsService.GetSettings<SettingsBrowser>();

            // Backup, scheduled transfer and recent files appear only when split view is enabled,
            // even if they are pinned.
            if (cloudBrowser.EnableSplitView)
            {
                if (settings.IsBackupItemPinned)
                    items.Add(GetBackupItem());
                if (settings.IsScheduledTransferItemPinned)
                    items.Add(GetScheduledTransferItem());
                if (settings.IsRecentFilesItemPinned)
                    items.Add(recentFilesItem ??= new RecentFilesBrowserItemViewModel(cloudBrowser).BuildUp());
            }

            if (settings.IsFavoritesItemPinned)
                items.Add(favoritesItem ??= new FavoritesItemViewModel(cloudBrowser).BuildUp());

            // Records whether anything comes before the accounts, so the first account root can be
            // spaced apart from it.
            bool shouldInsert = items.Count > 0;
            BrowserItemViewModel firstCloudItem = null;
            foreach (var account in AccountsProvider.Instance.Accounts.OrderBy(x => x.OrderIndex))
            {
                // An account whose API or root folder throws is left out silently, and the
                // remaining accounts are still listed.
                try
                {
                    var rootFolder = BrowserItem.Create(ApiProvider.GetApi(account).GetRootFolder()).With(x => x.OrderIndex = account.OrderIndex);
                    items.Add(rootFolder);
                    firstCloudItem ??= rootFolder;
                }
                catch
                {
                }
            }

            // Example: main instance with favorites pinned and accounts A and B gives [child,
            // favorites, A, B], and A gets a top margin of 15. In the tree copy with nothing
            // pinned, shouldInsert is false and there is no margin.
            if (shouldInsert && firstCloudItem != null)
                firstCloudItem.TreeViewTopMargin = 15;

            // The work is synchronous, so the result is wrapped in an already-completed task.
            return ToCompletedTask(items);
        }

        /// <summary>
        /// The tree copy has no subfolders. Reading .Result does not block because GetContent
        /// always returns a completed task.
        /// </summary>
        protected override IEnumerable<BrowserItemViewModel> GetSubFolders()
        {
            if (fromTreeView)
                return new List<BrowserItemViewModel>();

            var items = GetContent().Result;

            if (IsHomeSectionExpanded())
                return items;

            // When the home section is collapsed, the pinned items are filtered out by reference.
            // The child home item and the account roots stay.
            return items.Where(IsNotPinnedItem).ToList();
        }

        /// <summary>
        /// Compares by reference with the cached fields, so it works only because GetContent adds
        /// those same instances. folderNotificationItem and childHomeItem are not counted as
        /// pinned.
        /// </summary>
        private bool IsPinnedItem(BrowserItemViewModel item)
        {
            return item != null && (ReferenceEquals(item, backupItem) || ReferenceEquals(item, scheduledTransferItem) || ReferenceEquals(item, recentFilesItem) || ReferenceEquals(item, favoritesItem));
        }

        private static Task<ObservableCollection<BrowserItemViewModel>> ToCompletedTask(ObservableCollection<BrowserItemViewModel> items)
        {
            var tcs = new TaskCompletionSource<ObservableCollection<BrowserItemViewModel>>();
            tcs.SetResult(items);
            return tcs.Task;
        }

        /// <summary>
        /// Closes each cached child that exists, then drops subscriptions. Any exception from
        /// closing the dashboard is ignored, so base.OnBrowserClose still runs.
        /// </summary>
        public override void OnBrowserClose()
        {
            backupItem?.OnBrowserClose();
            folderNotificationItem?.OnBrowserClose();
            scheduledTransferItem?.OnBrowserClose();
            recentFilesItem?.OnBrowserClose();
            favoritesItem?.OnBrowserClose();
            childHomeItem?.OnBrowserClose();

            TriggerService.UnsubscribeFromAll(this);

            SettingsService.GetSettings<SettingsBrowser>().PropertyChanged -= OnSettingsPropertyChanged;
            CommonHelper.IgnoreExceptions(CloseDashboard);

            base.OnBrowserClose();
        }

        /// <summary>
        /// Each subscription here has a matching removal in OnBrowserClose, through
        /// UnsubscribeFromAll and the PropertyChanged detach.
        /// </summary>
        public void OnBuiltUp()
        {
            TriggerService.Subscribe<OpenBackupDialogNotification>(this, OnOpenBackupDialog);
            TriggerService.Subscribe<OpenFolderNotificationDialogNotification>(this, OnOpenFolderNotificationDialog);
            TriggerService.Subscribe<OpenScheduledTransferDialogNotification>(this, OnOpenScheduledTransferDialog);

            SettingsService.GetSettings<SettingsBrowser>().PropertyChanged += OnSettingsPropertyChanged;

            TriggerService.Subscribe<LicenseActivatedNotification>(this, OnLicenseActivated);
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the four pin flags and the expanded flag trigger a refresh; all other settings
            // changes are ignored.
            if (e.PropertyName != nameof(SettingsBrowser.IsBackupItemPinned)
                && e.PropertyName != nameof(SettingsBrowser.IsScheduledTransferItemPinned)
                && e.PropertyName != nameof(SettingsBrowser.IsRecentFilesItemPinned)
                && e.PropertyName != nameof(SettingsBrowser.IsFavoritesItemPinned)
                && e.PropertyName != nameof(SettingsBrowser.IsHomeSectionExpanded))
                return;

            RefreshOnUiThread();
        }

        private void RequestRefresh()
        {
            RefreshOnUiThread();
        }

        private void RefreshOnUiThread()
        {
            GuiUtils.Invoke(RefreshView, true);
        }

        private void OpenAddStorageDialog()
        {
            TriggerService.Push(new OpenAddNewStorageDialog());
        }

        private BackupBrowserItemVm GetBackupItem()
        {
            // OpenGate is set to CanUseBackup, which checks the license and shows the plan dialog
            // when the feature is not allowed.
            return backupItem ??= new BackupBrowserItemVm() { ParentBrowser = cloudBrowser }.With(x => x.OpenGate = CanUseBackup).BuildUp();
        }

        private ScheduledTransferBrowserItemVm GetScheduledTransferItem()
        {
            return scheduledTransferItem ??= new ScheduledTransferBrowserItemVm() { ParentBrowser = cloudBrowser }.With(x => x.OpenGate = CanUseScheduledTransfer).BuildUp();
        }

        /// <summary>
        /// Returns true when the license allows the feature. Otherwise it shows a not-available
        /// dialog with the required tier on the application's root dialog host and returns false.
        /// </summary>
        private bool CheckLicenseFeature(LicenseFeature feature)
        {
            if (LicensingService.CanUse(feature))
                return true;

            var vm = new NotAvailableInThisPlanDialogViewModel(LicensingService.GetRequiredTier(feature), feature).BuildUp();

            GuiUtils.GetRootDialog(System.Windows.Application.Current).ShowDialog(vm.AsTitleDialog());
            return false;
        }

        private FolderNotificationBrowserItemVm GetFolderNotificationItem()
        {
            return folderNotificationItem ??= new FolderNotificationBrowserItemVm().BuildUp();  
        }

        /// <summary>
        /// In main mode, each opening builds a new dashboard and shows it as the browser's current
        /// dialog. The field keeps the latest one so CloseDashboard can close it.
        /// </summary>
        public override void OnOpenedInBrowser()
        {
            if (cloudBrowser.IsMainMode) {
                dashboard = new DashboardViewModel(this, cloudBrowser).BuildUp();
                cloudBrowser.Navigation.SetCurrentDialog(dashboard);
                cloudBrowser.ShowInBrowserDialog(dashboard);
            }
            base.OnOpenedInBrowser();
        }

        private void OnOpenBackupDialog(OpenBackupDialogNotification x)
        {
            // Notifications are broadcast, so the handler acts only on those aimed at this
            // browser. Navigation is then marshalled to the UI thread, and the item is created on
            // first use.
            if (x.BrowserVm != cloudBrowser)
                return;

            GuiUtils.Invoke(() =>
            {
                cloudBrowser.Navigation.Navigate(GetBackupItem());
            });
        }

        private void OnOpenFolderNotificationDialog(OpenFolderNotificationDialogNotification x)
        {
            if (x.BrowserVm != cloudBrowser)
                return;

            GuiUtils.Invoke(() =>
            {
                cloudBrowser.Navigation.Navigate(GetFolderNotificationItem());
            });
        }

        private void OnOpenScheduledTransferDialog(OpenScheduledTransferDialogNotification x)
        {
            if (x.BrowserVm != cloudBrowser)
                return;

            GuiUtils.Invoke(() =>
            {
                cloudBrowser.Navigation.Navigate(GetScheduledTransferItem());
            });
        }

        private bool IsNotPinnedItem(BrowserItemViewModel x)
        {
            return !IsPinnedItem(x);
        }

        private void CloseDashboard()
        {
            dashboard?.CloseDialog(true);
        }

        private void OnLicenseActivated(LicenseActivatedNotification notification)
        {
            RequestRefresh();
        }


        /// <summary>
        /// The tree copy only needs its toolbar refreshed. The main instance refreshes navigation
        /// when home is the current folder, then rebuilds its subfolders so the tree reflects pin
        /// and expand changes.
        /// </summary>
        private void RefreshView()
        {
            if (fromTreeView)
            {
                RefreshToolbar();
                return;
            }

            if (cloudBrowser.Content.CurrentFolder == this)
                cloudBrowser.Navigation.Refresh();

            RefreshSubFolders();
        }

        private bool CanUseBackup()
        {
            return CheckLicenseFeature(LicenseFeature.Backup);
        }

        private bool CanUseScheduledTransfer()
        {
            return CheckLicenseFeature(LicenseFeature.ScheduledTransfer);
        }
    }
}
