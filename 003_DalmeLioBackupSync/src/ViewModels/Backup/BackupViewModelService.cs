/*
 * Keeps a list of backup view models, with a sorted and filtered view for binding, in step with
 * backup events. Load subscribes its four handlers on the first call only, then fetches every
 * backup, wraps each one and rebuilds the collection and its default view. After Load, the added,
 * removed, updated and progress events change that collection in place. Load must finish before an
 * event can find anything, because Items is null until then.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Models.Backup;
using DalmeLio.Requests.Notifications.Backup;
using DalmeLio.Requests.Services;

namespace DalmeLio.BackupSync.ViewModels.Backup
{
	public class BackupViewModelService
	{
		private readonly ITriggerService _triggerService;
		private readonly IBackupRequestsService _requestsService;
		private readonly ICacheService _cacheService;
		/// <summary>
		/// Predicate set by SetFilter. While it is null, every item passes the view's filter.
		/// </summary>
		private Predicate<object> _filter;
		/// <summary>
		/// Lock object that WPF uses when it reads Items from threads other than the one that
		/// created the collection.
		/// </summary>
		private readonly object _itemsLock = new object();

		private bool IsSubscribed { get; set; }

		public ICollectionView View { get; private set; }
		public ObservableCollection<BackupItemVm> Items { get; private set; }

		public BackupViewModelService(ITriggerService triggerService,
			IBackupRequestsService requestsService,
			ICacheService cacheService)
		{
			_triggerService = triggerService;
			_requestsService = requestsService;
			_cacheService = cacheService;
		}
		public async Task Load()
		{
			// Repeated Load calls reuse the first subscriptions, so each event reaches its handler
			// once, not once per load.
			if (!IsSubscribed) {
				await _triggerService.Subscribe<BackupItemAdded>(this, OnAdded);
				await _triggerService.Subscribe<BackupItemRemoved>(this, OnRemoved);
				await _triggerService.Subscribe<BackupItemUpdated>(this, OnUpdated);
				await _triggerService.Subscribe<BackupProgressChanged>(this, OnProgressChanged);
				IsSubscribed = true;
			}

			// Fetched before the UI lambda runs, so only building the collection and view goes
			// through GuiUtils.Invoke.
			List<BackupItem> exchanges = await _requestsService.GetAll();

			NeatView.Misc.GuiUtils.Invoke(() => {
				// Each Load replaces Items and View with new instances, so bindings must read them
				// again after every call.
				Items = new ObservableCollection<BackupItemVm>(exchanges.Select(c => new BackupItemVm(c)));
				foreach (BackupItemVm item in Items) {
					// Seeds progress from the cache, so a backup already running shows its
					// progress before the next BackupProgressChanged event arrives.
					item.ProgressDescription = _cacheService.GetBackupProgress(item.Id);
				}
				BindingOperations.EnableCollectionSynchronization(Items, _itemsLock);

				View = CollectionViewSource.GetDefaultView(Items);
				View.Filter = Filter;
				View.GroupDescriptions.Clear();
				// Newest DateAdded first. Because the view belongs to a new collection, it starts
				// with only this one sort.
				View.SortDescriptions.Add(new SortDescription(nameof(BackupItemVm.DateAdded), ListSortDirection.Descending));
			}, true);
		}
		private void OnUpdated(BackupItemUpdated obj)
		{
			if (Items == null) {
				return;
			}
			// Matches on Model.Id, while OnProgressChanged matches on the view model's Id. An
			// event for an unknown backup does nothing.
			BackupItemVm info = Items.FirstOrDefault(c => c.Model.Id == obj.Item.Id);
			info?.UpdateModel(obj.Item);
		}

		private void OnRemoved(BackupItemRemoved obj)
		{
			try {
				// Any exception raised here, including one while Items is still null, is swallowed
				// and the event is lost.
				NeatView.Misc.GuiUtils.Invoke(() => {
					Items.RemoveAll(c => c.Id == obj.Id);
				}, true);
			} catch (Exception) {
				// ignored
			}
		}

		private void OnAdded(BackupItemAdded obj)
		{
			try {
				NeatView.Misc.GuiUtils.Invoke(() => {
					Items.Add(new BackupItemVm(obj.Item));
				}, true);
			} catch (Exception) {
				// ignored
			}
		}
		private void OnProgressChanged(BackupProgressChanged obj)
		{
			if (Items == null) {
				return;
			}
			BackupItemVm info = Items.FirstOrDefault(c => c.Id == obj.BackupId);
			if (info != null) {
				info.ProgressDescription = obj.Progress;
			}
		}
		public void SetFilter(Predicate<object> filter)
		{
			_filter = filter;
		}
		private bool Filter(object obj)
		{
			// Reads _filter on every call, so the view uses whatever predicate SetFilter last
			// stored the next time it filters again.
			return _filter == null || _filter(obj);
		}
	}
}
