/*
 * Keeps the recent-files list shown in the UI in step with the recent-files request service. Load
 * fetches every entry, wraps each in an item view model and hands the set to a
 * RecentFilesGrouping, whose view and flat item list are exposed for binding. After the first
 * Load, notifications for added, removed, bulk-removed and updated files patch both the grouping
 * and a path-keyed index. Load, add and remove apply their changes through GuiUtils.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DalmeLio.Core.Services;
using DalmeLio.Requests.Notifications.RecentFiles;
using DalmeLio.Requests.Services;
using NeatView.Misc;

namespace DalmeLio.Dialogs.ViewModels.RecentFiles;

public class RecentFilesViewModelService
{
    /// <summary>
    /// Guards the subscriptions so that calling Load again reloads the data without registering the
    /// handlers a second time.
    /// </summary>
    private bool _initialized;
    
    private readonly ITriggerService _triggerService;
    private readonly IRecentFilesRequestsService _requestsService;
    /// <summary>
    /// Maps a file's full path to its view model so removals can find it without scanning the
    /// grouping; Load, add, remove and Reset change this index together with the grouping.
    /// </summary>
    private readonly Dictionary<string, RecentFilesItemViewModel> _itemsDict = new();
    
    private readonly RecentFilesGrouping _grouping;
    
    public RecentFilesViewModelService(ITriggerService triggerService,
        IRecentFilesRequestsService requestsService)
    {
        _triggerService = triggerService;
        _requestsService = requestsService;
        _grouping = new RecentFilesGrouping();
    }

    public ICollectionView View => _grouping.View;

    public ObservableCollection<object> Items => _grouping.FlatItems;

    public async Task Load()
    {
        if (!_initialized)
        {
            await _triggerService.Subscribe<RecentFileAdded>(this, OnRecentFileAdded).ConfigureAwait(false);
            await _triggerService.Subscribe<RecentFileRemoved>(this, OnRecentFileRemoved).ConfigureAwait(false);
            await _triggerService.Subscribe<RecentFilesRemoved>(this, OnRecentFilesRemoved).ConfigureAwait(false);
            await _triggerService.Subscribe<RecentFileUpdated>(this, OnRecentFileUpdated).ConfigureAwait(false);
            _initialized = true;
        }

        // ConfigureAwait(false) lets fetching and wrapping continue off the UI thread; only the
        // hand-off to the grouping below is marshalled.
        var items = await _requestsService.GetAll().ConfigureAwait(false);
        
        var itemsCollection = new ObservableCollection<RecentFilesItemViewModel>(items.Select(e => new RecentFilesItemViewModel(e)));

        GuiUtils.Invoke(() =>
        {
            // The grouping is replaced and the index cleared and rebuilt inside one marshalled
            // call, so no other handler runs while the two disagree.
            _grouping.Initialize(itemsCollection);
            _itemsDict.Clear();
            
            foreach (var recentFilesItemViewModel in itemsCollection)
            {
                // Dictionary.Add throws on a duplicate path that comes twice in one result.
                _itemsDict.Add(recentFilesItemViewModel.Model.File.FullName, recentFilesItemViewModel);
            }
        });
    }

    private void OnRecentFileUpdated(RecentFileUpdated obj)
    {
        // This matches by ID against the incoming item rather than through the path index, and
        // the update runs on the calling thread.
        var item = Items.OfType<RecentFilesItemViewModel>().FirstOrDefault(e => e.Id == obj.Item.Id);

        item?.Update(obj.Item);
    }
    
    private void OnRecentFilesRemoved(RecentFilesRemoved obj)
    {
        GuiUtils.Invoke(Reset);
    }

    private void OnRecentFileRemoved(RecentFileRemoved obj)
    {
        GuiUtils.Invoke(() =>
        {
            // A path that is not indexed, for example one already removed, leaves item null and
            // nothing changes.
            _itemsDict.TryGetValue(obj.Path, out var item);

            if (item != null)
            {
                _grouping.RemoveItem(item);
                
                _itemsDict.Remove(obj.Path);
            }
        });
    }

    private void OnRecentFileAdded(RecentFileAdded obj)
    {
        // The index is filled before the grouping, so a path that is already indexed throws before
        // the grouping is touched.
        var viewModel = new RecentFilesItemViewModel(obj.Item);

        GuiUtils.Invoke(() =>
        {
            _itemsDict.Add(viewModel.Model.File.FullName, viewModel);

            _grouping.AddItem(viewModel);
        });
    }

    /// <summary>
    /// The predicate is passed straight to the grouping and is called with the objects of its list.
    /// </summary>
    public void SetFilter(Predicate<object> filter)
    {
        _grouping.SetFilter(filter);
    }

    /// <summary>
    /// A bulk removal empties both the grouping and the index instead of removing entries one by
    /// one.
    /// </summary>
    private void Reset()
    {
        _grouping.Initialize(new ObservableCollection<RecentFilesItemViewModel>());
        _itemsDict.Clear();
    }
}
