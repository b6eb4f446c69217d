/*
 * Keeps a bindable, sorted and filterable list of scheduled transfer item view models in step with
 * backend triggers. Load subscribes once to the add, remove, update and progress triggers, fetches
 * all items, gives each one its cached progress, and builds Items and View on the UI thread. After
 * that, the trigger handlers change the existing collection in place. Adds and removals run
 * through GuiUtils.Invoke, while updates and progress changes modify the matching item view model.
 * Filtering goes through a replaceable predicate that View reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Requests.Notifications.ScheduledTransfer;
using DalmeLio.Requests.Services;
using NeatView.Misc;
using Serilog;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer
{
   public class ScheduledTransferViewModelService
   {
      #region Var

      private readonly ITriggerService _triggerService;
      private readonly IScheduledTransferRequestsService _requestsService;
      private readonly ICacheService _cacheService;
      /// <summary>
      /// Predicate set by SetFilter; when it is null, every item passes.
      /// </summary>
      private Predicate<object> _filter;

      #endregion

      #region Prop

      /// <summary>
      /// Ensures Load registers the four trigger handlers only on its first call, even though later
      /// calls rebuild Items.
      /// </summary>
      bool IsSubscribed { get; set; }

      public ICollectionView View { get; private set; }

      public ObservableCollection<ScheduledTransferItemVm> Items { get; private set; }

      #endregion

      public ScheduledTransferViewModelService(ITriggerService triggerService, IScheduledTransferRequestsService requestsService, ICacheService cacheService)
      {
         _triggerService = triggerService;
         _requestsService = requestsService;
         _cacheService = cacheService;
      }

      #region Load

      /// <summary>
      /// Lock passed to WPF through EnableCollectionSynchronization, so the binding system takes it
      /// when it accesses Items.
      /// </summary>
      readonly object _itemsLock = new object();
      public async Task Load()
      {
         if (!IsSubscribed)
         {
            await _triggerService.Subscribe<ScheduledTransferItemAdded>(this, OnAdded);
            await _triggerService.Subscribe<ScheduledTransferItemRemoved>(this, OnRemoved);
            await _triggerService.Subscribe<ScheduledTransferItemUpdated>(this, OnUpdated);
            await _triggerService.Subscribe<ScheduledTransferProgressChanged>(this, OnProgressChanged);

            IsSubscribed = true;
         }

         // The request is awaited outside GuiUtils.Invoke; only building the collection and the
         // view runs inside it.
         List<ScheduledTransferItem> items = await _requestsService.GetAll();

         NeatView.Misc.GuiUtils.Invoke(() =>
         {
            // Each Load replaces Items and View with new instances instead of clearing the old
            // collection, so anything holding the previous View must read the property again.
            Items = new ObservableCollection<ScheduledTransferItemVm>(items.Select(c => new ScheduledTransferItemVm(c)));

            foreach (ScheduledTransferItemVm item in Items)
            {
               item.ProgressDescription = _cacheService.GetScheduledTransferProgress(item.Id);
            }

            BindingOperations.EnableCollectionSynchronization(Items, _itemsLock);

            View = CollectionViewSource.GetDefaultView(Items);
            View.Filter = Filter;
            View.GroupDescriptions.Clear();
            // Newest DateAdded first, so an item appended later by OnAdded is still shown in date
            // order.
            View.SortDescriptions.Add(new SortDescription(nameof(ScheduledTransferItemVm.DateAdded), ListSortDirection.Descending));
         });
      }

      #endregion

      #region Updates

      /// <summary>
      /// An update that arrives before the first load has created Items is dropped.
      /// </summary>
      private void OnUpdated(ScheduledTransferItemUpdated obj)
      {
         if (Items == null)
         {
            return;
         }

         ScheduledTransferItemVm item = Items.FirstOrDefault(c => c.Model.Id == obj.Item.Id);
         if (item != null)
         {
            item.UpdateModel(obj.Item);
         }
      }

      /// <summary>
      /// Removes every item whose Id matches. An exception, such as Items still being null before
      /// the first Load, is caught and ignored.
      /// </summary>
      private void OnRemoved(ScheduledTransferItemRemoved obj)
      {
         try
         {
            GuiUtils.Invoke(() => { Items.RemoveAll(c => c.Id == obj.Id); });
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Appends a view model built from the event's item; the sort description, not the position
      /// in Items, decides where it appears.
      /// </summary>
      private void OnAdded(ScheduledTransferItemAdded obj)
      {
         try
         {
            GuiUtils.Invoke(() => { Items.Add(new ScheduledTransferItemVm(obj.Item)); });
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Progress for an Id that is not in Items is ignored. Progress that arrives before the first
      /// Load is not kept here, and Load reads its starting values from the cache service instead.
      /// </summary>
      private void OnProgressChanged(ScheduledTransferProgressChanged obj)
      {
         if (Items == null)
         {
            return;
         }

         ScheduledTransferItemVm item = Items.FirstOrDefault(c => c.Id == obj.ScheduledTransferId);
         if (item != null)
         {
            item.ProgressDescription = obj.Progress;
         }
      }

      #endregion

      #region Filter 

      /// <summary>
      /// Only stores the predicate and does not refresh View, so items already shown are
      /// re-evaluated only when the view filters again.
      /// </summary>
      public void SetFilter(Predicate<object> filter)
      {
         _filter = filter;
      }

      /// <summary>
      /// Handed to View.Filter in Load, so a later change to _filter needs no new view.
      /// </summary>
      private bool Filter(object obj)
      {
         return _filter == null || _filter(obj);
      }

      #endregion
   }
}
