/*
 * Keeps the sync item list in step with the request service. Load subscribes once to added,
 * removed and updated notifications, fetches every item, and then, inside GuiUtils.Invoke,
 * rebuilds Items and its default view sorted newest first. The view's filter goes through Filter,
 * which defers to the predicate given by SetFilter, so that predicate can be set or changed after
 * Load. The notification handlers then add, remove or update rows in place.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Requests.Notifications.Sync;
using DalmeLio.Requests.Services;
using NeatView.Misc;

namespace DalmeLio.BackupSync.ViewModels.Sync
{
    public class ViewModelService
    {
        /// <summary>
        /// Passed to EnableCollectionSynchronization so WPF bindings coordinate their access with
        /// changes to Items.
        /// </summary>
        private readonly object _itemsLock = new object();
        private readonly ITriggerService _triggerService;
        private readonly ISyncRequestsService _requestsService;
        private Predicate<object> _filter;

        /// <summary>
        /// Set after the three subscriptions so a second Load does not register the handlers again,
        /// which would, for example, add each new item twice.
        /// </summary>
        private bool IsSubscribed { get; set; }

        public ICollectionView View { get; private set; }

        public ObservableCollection<ItemViewModel> Items { get; private set; }

        public ViewModelService(ITriggerService triggerService,
                                ISyncRequestsService requestsService)
        {
            _triggerService = triggerService;
            _requestsService = requestsService;
        }

        public async Task Load()
        {
            if (!IsSubscribed)
            {
                await _triggerService.Subscribe<SyncAdded>(this, OnAdded);
                await _triggerService.Subscribe<SyncRemoved>(this, OnRemoved);
                await _triggerService.Subscribe<SyncUpdated>(this, OnUpdated);
                IsSubscribed = true;
            }

            var exchange = await _requestsService.GetAll();

            GuiUtils.Invoke(() =>
            {
                // Each Load replaces both Items and View with new objects, so readers must fetch
                // View again.
                Items = new ObservableCollection<ItemViewModel>(exchange.Select(c => new ItemViewModel(c)));

                BindingOperations.EnableCollectionSynchronization(Items, _itemsLock);

                View = CollectionViewSource.GetDefaultView(Items);

                // Assigning the wrapper rather than _filter lets SetFilter take effect at the next
                // refresh without touching the view.
                View.Filter = Filter;

                View.GroupDescriptions.Clear();

                // Sorting descending by DateAdded puts the most recently added sync first.
                View.SortDescriptions.Add(
                    new SortDescription(
                        nameof(ItemViewModel.DateAdded),
                        ListSortDirection.Descending));
            }, true);
        }

        private void OnRemoved(SyncRemoved obj)
        {
            try
            {
                GuiUtils.Invoke(() =>
                {
                    // Removes every row with a matching id. Exceptions that reach the catch are
                    // discarded, leaving the list as it was.
                    Items.RemoveAll(c => c.Id == obj.Id);
                }, true);
            }
            catch (Exception)
            {
            }
        }

        private void OnAdded(SyncAdded obj)
        {
            try
            {
                GuiUtils.Invoke(() =>
                {
                    // There is no id check, so a notification for an item already listed adds a
                    // second row.
                    Items.Add(new ItemViewModel(obj.Item));
                }, true);
            }
            catch (Exception)
            {
            }
        }

        private void OnUpdated(SyncUpdated obj)
        {
            // Runs on the notifying thread and matches on Model.Id; an update for an item not in
            // the list is ignored, and so is an update that arrives before Load has created Items.
            if (Items == null) return;
            var itemVm = Items.FirstOrDefault(c => c.Model.Id == obj.Item.Id);

            // Keeps the same row object and rebinds all its properties to the new SyncItem.
            itemVm?.UpdateModel(obj.Item);
        }

        public void SetFilter(Predicate<object> filter)
        {
            _filter = filter;
        }

        private bool Filter(object obj)
        {
            // With no predicate set, every item passes.
            return _filter == null || _filter(obj);
        }
    }
}
