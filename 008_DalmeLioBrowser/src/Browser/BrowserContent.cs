/*
 * Shows one folder's contents as a filtered and sorted WPF collection view, and keeps that view in
 * step with cache notifications. OpenFolder loads a folder's content, then sets CurrentFolder and
 * then Items. The Items setter rebuilds ItemsView with ContentFilter and the sort order from
 * settings. Once OnBuiltUp subscribes to the trigger service, item and content notifications pass
 * through ContentChangedEventRunner, and collection edits are posted to the UI thread. Account
 * notifications refresh the home folder. Dispose closes the home folder and drops every
 * subscription.
 */
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Models;
using DalmeLio.Browser.Settings;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Notifications.Account;
using DalmeLio.Core.Models.Notifications.Cache;
using DalmeLio.Core.Services;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

#nullable enable

namespace DalmeLio.Browser.Browser
{
    /// <summary>
    /// SettingsService and TriggerService start as null! and must be assigned before OnBuiltUp runs
    /// and before Items is first set, because the setter's sorting reads settings.
    /// </summary>
    public class BrowserContent : ViewModelBase, IBuildUpInitialize, IDisposable
    {
        /// <summary>
        /// The owning browser supplies the busy flag, the window, search state and navigation.
        /// </summary>
        private readonly BrowserViewModel _browser;
        private BrowserItemViewModel? _currentFolder;
        private ObservableCollection<BrowserItemViewModel>? _items;
        /// <summary>
        /// An extra predicate from SetFilter, checked only after every built-in rule in
        /// ContentFilter has passed.
        /// </summary>
        private Predicate<object>? _filter;
        public BrowserContent(BrowserViewModel browser)
        {
            _browser = browser;
        }
        public ISettingsService SettingsService { get; set; } = null!;
        /// <summary>
        /// Fetched from SettingsService on every access, so sorting and hidden-file checks always
        /// use the current settings.
        /// </summary>
        private SettingsBrowser SettingsBrowser => SettingsService.GetSettings<SettingsBrowser>();
        public ITriggerService TriggerService { get; set; } = null!;
        public BrowserItemViewModel? HomeFolder { get; set; }
        public ObservableCollection<BrowserItemViewModel>? Items
        {
            get => _items;
            // Each assignment takes the default view of the new collection and sets filter and
            // sort inside DeferRefresh, so the view refreshes once after both are in place instead
            // of once per change. ApplySorting reads CurrentFolder, so CurrentFolder must be set
            // first.
            private set
            {
                _items = value;
                ItemsView = CollectionViewSource.GetDefaultView(_items);
                using (ItemsView!.DeferRefresh())
                {
                    ItemsView.Filter = ContentFilter;
                    ApplySorting();
                }
                // Both properties are raised because a new collection also means a new view object
                // for bindings.
                RaisePropertyChanged(() => Items);
                RaisePropertyChanged(() => ItemsView);
            }
        }
        public ICollectionView? ItemsView { get; private set; }
        public BrowserItemViewModel? CurrentFolder
        {
            get => _currentFolder;
            // IsSearchResultsFolder depends on this value, so it is raised here as well.
            private set
            {
                _currentFolder = value;
                RaisePropertyChanged(() => CurrentFolder);
                RaisePropertyChanged(() => IsSearchResultsFolder);
            }
        }
        public bool IsSearchResultsFolder => CurrentFolder is SearchResultsFolderViewModel;
        /// <summary>
        /// IsBusy is cleared in finally, so it resets even when GetContent throws. The refresh flag
        /// is only passed on to GetContent.
        /// </summary>
        internal async Task OpenFolder(BrowserItemViewModel folder, bool refresh)
        {
            try
            {
                _browser.IsBusy = true;
                using (PerfProbe.Measure("BrowserContent.OpenFolder.LoadContent"))
                {
                    var content = await folder.GetContent(refresh);
                    using (PerfProbe.Measure("BrowserContent.OpenFolder.ApplyProjection"))
                    {
                        // Virtualization is sized from the item count before the items are bound.
                        _browser.Window.EnsureVirtualization(content.Count);
                        CurrentFolder = folder;
                        Items = content;
                    }
                }
            }
            finally
            {
                _browser.IsBusy = false;
            }
        }
        /// <summary>
        /// Merges a fresh listing into the existing Items rather than replacing the collection.
        /// Matched view models get the new model, unmatched entries become new items, and cached
        /// items whose ID is missing from the listing are removed. Example: Items holds file a and
        /// folder b, and the listing holds folder b and file c. b's model is updated, c is added, a
        /// is removed, and UpdateTreeView ends false because neither c nor a is a directory.
        /// </summary>
        private void OnContentUpdated(CacheUpdateNotification args)
        {
            var notification = (ContentUpdatedNotification)args;
            if (!IsForCurrentFolder(args))
                return;
            // Keyed like the entries below; ToDictionary throws if two items share an ID and kind.
            var cachedItems = Items!.ToDictionary(i => $"{i.ID}{i.IsDirectory}");
            var itemsToAdd = new List<BrowserItemViewModel>();
            foreach (var entry in notification.Content)
            {
                // The current-folder check is repeated between steps, so a listing is dropped if
                // the user moves to another folder mid-merge.
                if(!IsForCurrentFolder(args)) return;
                // The key is the entry ID followed by the directory flag, so "abc" and a folder
                // gives "abcTrue", the same shape as the keys of cachedItems.
                var entryUniqueId = $"{entry.ID}{entry.IsDirectory}";
                if (cachedItems.TryGetValue(entryUniqueId, out var viewModel))
                {
                    // Existing items get their model on the calling thread; only adds and removals
                    // go through BeginInvoke.
                    viewModel.Model = entry;
                }
                else
                {
                    itemsToAdd.Add(BrowserItem.Create(entry));
                }
            }
            if(!IsForCurrentFolder(args)) return;
            // Removal compares IDs alone, without the directory flag.
            var newIds = new HashSet<string>(notification.Content.Select(p => p.ID));
            var itemsToRemove = new List<BrowserItemViewModel>();
            // A snapshot is scanned so that queued UI-thread edits to Items cannot disturb the
            // enumeration.
            foreach (var cached in Items!.ToList())
            {
                if (!IsForCurrentFolder(args)) return;
                if (!newIds.Contains(cached.ID))
                {
                    itemsToRemove.Add(cached);
                }
            }
            if (itemsToAdd.Any())
                GuiUtils.BeginInvoke(() => itemsToAdd.ForEach(item => Items!.Add(item)));
            if(itemsToRemove.Any())
                GuiUtils.BeginInvoke(() => itemsToRemove.ForEach(item => Items!.Remove(item)));
            // ContentChangedEventRunner reads this flag right after this method returns, via
            // UpdateBrowserTree.
            args.UpdateTreeView = itemsToAdd.Any(p => p.IsDirectory) || itemsToRemove.Any(p => p.IsDirectory);
        }
        private void OnItemAdded(CacheUpdateNotification args)
        {
            var notification = (ItemAddedNotification)args;
            // A repeated add notification for the same full name is ignored, so no duplicate row
            // appears.
            if (Items!.Any(p => p.FullName == notification.Item.FullName)) return;
            var item = BrowserItem.Create(notification.Item);
            GuiUtils.BeginInvoke(() => Items!.Add(item));
        }
        private void OnItemRemoved(CacheUpdateNotification args)
        {
            var notification = (ItemRemovedNotification)args;
            var item = Items!.FirstOrDefault(p => p.FullName == notification.Item.FullName);
            if (item != null)
                GuiUtils.BeginInvoke(() => Items!.Remove(item));
        }
        /// <summary>
        /// Looks the item up by its new full name. If none is found, as after a rename, the item
        /// still listed under OldFullName is told to re-raise all its properties.
        /// </summary>
        private void OnItemUpdated(CacheUpdateNotification args)
        {
            var notification = (ItemUpdatedNotification)args;
            var item = Items!.FirstOrDefault(p => p.FullName == notification.Item.FullName);
            if (item != null)
                item.Model = notification.Item;
            else
                Items!.FirstOrDefault(p => p.FullName == notification.OldFullName)?.NotifyAllChanged();
        }
        /// <summary>
        /// The handler runs only for the current folder, but UpdateBrowserTree runs for every
        /// notification.
        /// </summary>
        private void ContentChangedEventRunner(CacheUpdateNotification args, Action<CacheUpdateNotification> handler)
        {
            if (IsForCurrentFolder(args))
                handler(args);
            UpdateBrowserTree(args);
        }
        /// <summary>
        /// Returns false when no folder with a model is open. Otherwise both the account ID and the
        /// folder path must match.
        /// </summary>
        private bool IsForCurrentFolder(CacheUpdateNotification args) => CurrentFolder?.Model != null && CurrentFolder.Model.AccountId == args.AccountId && CurrentFolder.FullName == args.FolderPath;
        /// <summary>
        /// If the home folder is showing and the event is not AccountUpdated, navigation is
        /// refreshed through GuiUtils.Invoke first. In every case the home folder re-raises its
        /// Model so the account list redraws.
        /// </summary>
        private void OnAccountsCollectionChanged(AccountEventArgs e)
        {
            if(CurrentFolder == HomeFolder && e is not AccountUpdated)
            {
                GuiUtils.Invoke(() => _browser.Navigation.Refresh(), true);
                //Refresh view registered accounts
                HomeFolder!.RaisePropertyChanged(nameof(HomeFolder.Model));
            }
            else
            {
                //Refresh view registered accounts
                HomeFolder!.RaisePropertyChanged(nameof(HomeFolder.Model));
            }
        }
        private void UpdateBrowserTree(CacheUpdateNotification args)
        {
            if(args.Item?.IsDirectory == false)
                return;
            if (args is not (ItemAddedNotification or ItemRemovedNotification or ContentUpdatedNotification))
                return;
            if(!_browser.Window.IsTreeViewVisible)
                return;
            if (args is ContentUpdatedNotification && !args.UpdateTreeView)
                return;
        }
        /// <summary>
        /// Only stores the predicate; the view is not refreshed here, so the predicate takes effect
        /// at the next refresh.
        /// </summary>
        public void SetFilter(Predicate<object>? filter)
        {
            _filter = filter;
        }
        /// <summary>
        /// The WPF view calls this for each item; the cast assumes the collection holds only
        /// BrowserItemViewModel. Rules run in order: delete-markers, top-level tree items, folders
        /// starting with "..", search mismatches, hidden local files, then the external filter.
        /// </summary>
        private bool ContentFilter(object obj)
        {
            var item = (BrowserItemViewModel)obj;
            // Hide delete-markers in a single folder view
            if (item.Type == StorageEntryType.DeleteMarker)
                return false;
            if (item.IsTopLevelTreeItem)
                return false;
            if (item.IsDirectory)
            {
                // Hide folders whose name starts with ".."
                if (item.Name?.StartsWith("..") ?? false)
                    return false;
            }
            var isAccept = true;
            // ApplySearchQuery is consulted only while a query exists; otherwise every item passes
            // this step.
            if (_browser.Search.HasSearchQuery)
            {
                isAccept = _browser.Search.ApplySearchQuery(item);
            }
            if (isAccept == false)
                return false;
            // The local computer's hidden entries, read from the disk, unless the View menu shows them.
            if (!SettingsBrowser.ShowHiddenFiles && item.Type != StorageEntryType.Drive && item.Account != null
                && item.Account.ID == AccountsProvider.Instance.LocalAccount?.ID
                && (new System.IO.FileInfo(item.Model.ID).Attributes & System.IO.FileAttributes.Hidden) != 0)
                return false;
            if (_filter != null)
                return _filter(obj);
            return true;
        }
        /// <summary>
        /// Every subscription is registered under this instance, which lets Dispose remove them all
        /// with one call. All four item notifications share ContentChangedEventRunner, and all four
        /// account notifications share one handler.
        /// </summary>
        public void OnBuiltUp()
        {
            TriggerService.Subscribe<ItemRemovedNotification>(this, notification => ContentChangedEventRunner(notification, OnItemRemoved));
            TriggerService.Subscribe<ContentUpdatedNotification>(this, notification => ContentChangedEventRunner(notification, OnContentUpdated));
            TriggerService.Subscribe<ItemUpdatedNotification>(this, notification => ContentChangedEventRunner(notification, OnItemUpdated));
            TriggerService.Subscribe<ItemAddedNotification>(this, notification => ContentChangedEventRunner(notification, OnItemAdded));
            TriggerService.Subscribe<StorageAdded>(this, OnAccountsCollectionChanged);
            TriggerService.Subscribe<StorageLoaded>(this, OnAccountsCollectionChanged);
            TriggerService.Subscribe<StorageRemoved>(this, OnAccountsCollectionChanged);
            TriggerService.Subscribe<AccountUpdated>(this, OnAccountsCollectionChanged);
        }
        /// <summary>
        /// HomeFolder must be set before disposal, since it is dereferenced without a check.
        /// </summary>
        public void Dispose()
        {
            HomeFolder!.OnBrowserClose();
            TriggerService.UnsubscribeFromAll(this);
        }
        /// <summary>
        /// Re-reads the sort settings; the deferred refresh makes clearing and re-adding cause a
        /// single re-sort. A folder must already be open so that ItemsView exists.
        /// </summary>
        public void RaiseSortingChanged()
        {
            using (ItemsView!.DeferRefresh())
                ApplySorting();
        }
        /// <summary>
        /// Example: with SortingType Size and Descending, the view sorts by IsDirectory descending,
        /// which puts folders first, then by DisplaySize descending. With SortingType null, no sort
        /// is added and collection order stands.
        /// </summary>
        private void ApplySorting()
        {
            ItemsView!.SortDescriptions.Clear();
            // The "No accounts" folder ignores the settings and sorts by Type ascending only.
            if (CurrentFolder?.ID == "No accounts")
            {
                ItemsView.SortDescriptions.Add(new SortDescription(nameof(BrowserItemViewModel.Type), ListSortDirection.Ascending));
                return;
            }
            if (SettingsBrowser.SortingType != null)
            {
                var sortDirection = SettingsBrowser.SortingDirection == SortingDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
                // Stays empty for any SortingType the switch does not handle, and then no sort
                // descriptions are added.
                string? sortPath = string.Empty;
                switch (SettingsBrowser.SortingType)
                {
                    case SortingType.Name:
                        sortPath = nameof(BrowserItemViewModel.DisplayName);
                        break;
                    case SortingType.Modification:
                        sortPath = nameof(BrowserItemViewModel.DisplayModified);
                        break;
                    case SortingType.Type:
                        sortPath = nameof(BrowserItemViewModel.DisplayType);
                        break;
                    case SortingType.Size:
                        sortPath = nameof(BrowserItemViewModel.DisplaySize);
                        break;
                    case SortingType.Creation:
                        sortPath = nameof(BrowserItemViewModel.DisplayCreated);
                        break;
                }
                // Directory always should be placed on top
                if (!string.IsNullOrEmpty(sortPath))
                {
                    ItemsView.SortDescriptions.Add(new SortDescription(nameof(BrowserItemViewModel.IsDirectory), ListSortDirection.Descending));
                    ItemsView.SortDescriptions.Add(new SortDescription(sortPath, sortDirection));
                }
            }
        }
        /// <summary>
        /// Runs on the UI thread through BeginInvoke, so the caller does not wait for the
        /// navigation.
        /// </summary>
        public void OnCurrentFolderDeleted(BrowserItemViewModel folder)
        {
            GuiUtils.BeginInvoke(() =>
            {
                // The deleted folder's parent is where to go; without one (no account, or the root)
                // navigation is refreshed instead.
                var parent = folder.MyParent;
                if (parent == null)
                {
                    _browser.Navigation.Refresh();
                    return;
                }
                // The navigation is not awaited, so its errors are not observed here.
                _ = _browser.Navigation.Navigate(parent);
            });
        }
    }
}
