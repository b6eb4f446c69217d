/*
 * Holds the folder notification view models shown in the UI and keeps them in step with background
 * triggers. Load subscribes once to added, removed, updated and progress triggers and fetches
 * every item through the requests service. It then rebuilds Items on the GUI thread, fills each
 * item's progress from the cache, turns on cross-thread collection synchronization and builds a
 * filtered view sorted newest first. The trigger handlers afterwards add, remove or update entries
 * in place, and SetFilter stores the predicate the view applies.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using DalmeLio.Core.Dispatcher;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Background;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Requests.Notifications.FolderNotification;
using DalmeLio.Requests.Services;
using NeatView.Misc;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications
{
    public class FolderNotificationViewModelService
    {
        private readonly ITriggerService _triggerService;
        private readonly IFolderNotificationRequestsService _requestsService;
        private readonly ICacheService _cacheService;
        /// <summary>
        /// Passed to EnableCollectionSynchronization, so WPF takes this lock when it reaches the
        /// collection from other threads.
        /// </summary>
        private readonly object _itemsLock = new object();
        private Predicate<object> _filter;
        /// <summary>
        /// Makes repeated Load calls skip subscribing again.
        /// </summary>
        private bool IsSubscribed { get; set; }

        public ICollectionView View { get; private set; }
        public ObservableCollection<FolderNotificationItemVm> Items { get; private set; }

        public FolderNotificationViewModelService(ITriggerService triggerService,
            IFolderNotificationRequestsService requestsService, ICacheService cacheService)
        {
            _triggerService = triggerService;
            _requestsService = requestsService;
            _cacheService = cacheService;
        }

        public async Task Load()
        {
            if (!IsSubscribed)
            {
                await _triggerService.Subscribe<FolderNotificationAdded>(this, OnAdded);
                await _triggerService.Subscribe<FolderNotificationRemoved>(this, OnRemoved);
                await _triggerService.Subscribe<FolderNotificationUpdated>(this, OnUpdated);
                await _triggerService.Subscribe<FolderNotificationProgressChanged>(this, OnProgressChanged);
                IsSubscribed = true;
            }

            // Each Load fetches everything again, even after the subscriptions exist.
            var allFolderNotifications = await _requestsService.GetAll();
            var exchanges = allFolderNotifications;

            GuiUtils.Invoke(() =>
            {
                // Each Load replaces Items with a new collection, so a reference taken earlier
                // keeps pointing at the previous one.
                Items = new ObservableCollection<FolderNotificationItemVm>(exchanges.Select(c =>
                {
                    return new FolderNotificationItemVm(c);
                }));
                foreach (var item in Items)
                {
                    item.ProgressDescription = _cacheService.GetFolderNotificationProgress(item.Id);
                }
                BindingOperations.EnableCollectionSynchronization(Items, _itemsLock);
                View = CollectionViewSource.GetDefaultView(Items);
                // The view calls the Filter wrapper, which reads _filter at evaluation time. A
                // predicate set later applies the next time the view evaluates its filter.
                View.Filter = Filter;
                View.GroupDescriptions.Clear();
                // Sorts newest first by the date each item was added.
                View.SortDescriptions.Add(new SortDescription(
                    $"{nameof(FolderNotificationItemVm.DateAdded)}",
                    ListSortDirection.Descending));
            });
        }

        private void OnUpdated(FolderNotificationUpdated obj)
        {
            // This runs on the calling thread. Update events can arrive before Load has created Items.
            if (Items == null) return;
            // Items are matched by model Id, and an Id that is not in the list is ignored.
            var exchange = Items.FirstOrDefault(c => c.Model.Id == obj.Item.Id);
            exchange?.UpdateModel(obj.Item);
        }

        private void OnRemoved(FolderNotificationRemoved obj)
        {
            // this exception can be thrown if item just doesn't exist in Items
            // occurs rarely. Should be a case of race condition when collection IDataModelChanged wasn't updated yet
            try
            {
                // Removes every entry with the given Id, so duplicates go too.
                GuiUtils.Invoke(() =>
                {
                    Items.RemoveAll(c => c.Id == obj.Id);
                });
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void OnAdded(FolderNotificationAdded obj)
        {
            try
            {
                // Any exception reaching this catch is discarded, and the item then stays out of
                // Items until the next Load.
                GuiUtils.Invoke(() => { Items.Add(new FolderNotificationItemVm(obj.Item)); });
            }
            catch (Exception)
            {
                // ignored
            }
        }


        private void OnProgressChanged(FolderNotificationProgressChanged obj) 
        {
            // Progress that arrives before Load, or for an Id not in the list, is dropped. The
            // update runs on the calling thread.
            if(Items == null) return;
            var folderNotification = Items.FirstOrDefault(c => c.Id == obj.FolderNotificationId);
            if (folderNotification != null)
            {
                folderNotification.ProgressDescription = obj.Progress;
            }
        }

        public void SetFilter(Predicate<object> filter)
        {
            _filter = filter;
        }

        private bool Filter(object obj)
        {
            // With no filter set, every item passes.
            return _filter == null || _filter.Invoke(obj);
        }
    }
}
