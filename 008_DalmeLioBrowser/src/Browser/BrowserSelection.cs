/*
 * Mirrors the list view's selection into Items. It is fed by SelectionChanged events through the
 * Changed command and reset by ClearSelectionCommand, Clear or ForceUpdate. Item holds the lone
 * entry when exactly one item is selected. After each change the properties panel is refreshed if
 * visible, the bound properties are re-announced, and SelectionChanged is raised for other
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Item;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using NeatView.Misc;

namespace DalmeLio.Browser.Browser;

public sealed class BrowserSelection : INotifyPropertyChanged
{
    private readonly BrowserViewModel _browser;
    /// <summary>
    /// Edited by OnChanged under _syncLock and emptied by Clear and ForceUpdate.
    /// </summary>
    public readonly List<BrowserItemViewModel> Items;
    private readonly object _syncLock = new();

    public BrowserSelection(BrowserViewModel browser)
    {
        _browser = browser;
        Items = new List<BrowserItemViewModel>();
    }

    public BrowserItemViewModel? Item { get; private set; }

    public bool HasSelection => Items.Count > 0;

    public string StatusText
    {
        get
        {
            if (Items.Count != 1)
                return Loc.Get("ItemsSelected", Items.Count);
            return Loc.Get("ItemSelected");
        }
    }

    public bool HasSelectedSize
    {
        // True only for a non-empty selection made up entirely of files. Two files give true, a
        // file and a folder give false, and an empty selection fails the Any check.
        get { return Items.All(i => i.IsFolder == false) && Items.Any(i => !i.IsFolder); }
    }

    public string SelectedSizeText
    {
        get
        {
            // Folders are left out of the sum, and the result is formatted by
            // CommonHelper.FormatSize.
            return CommonHelper.FormatSize(Items.Where(i => !i.IsFolder).Sum(i => i.Size));
        }
    }

    public List<BrowserItemViewModel> Resolve(BrowserItemViewModel? item)
    {
        // An explicit item wins, returned as a one-element list. Otherwise the method returns a
        // copy of the selection, so callers can iterate while the selection changes.
        return item == null ? Items.ToList() : [item];
    }

    public ICommand Changed => new DelegateCommand<SelectionChangedEventArgs>(OnChanged);
    public ICommand ClearSelectionCommand => new DelegateCommand(OnClearSelection);

    /// <summary>
    /// Unselecting in the list view can raise Changed and alter Items, so this loop enumerates
    /// a copy. Clear then empties whatever remains.
    /// </summary>
    private void OnClearSelection()
    {
        _browser.Window.ListView?.UnselectAll();
        foreach (var item in Items.ToList())
        {
            item.IsSelected = false;
        }
        Clear();
    }

    public event EventHandler? SelectionChanged;

    private void OnChanged(SelectionChangedEventArgs e)
    {
        lock (_syncLock)
        {
            // Removals run before additions, so an item that appears in both lists ends up
            // selected and in Items.
            foreach (var item in e.RemovedItems.OfType<BrowserItemViewModel>())
            {
                item.IsSelected = false;
                Items.Remove(item);
            }

            foreach (var item in e.AddedItems.OfType<BrowserItemViewModel>())
            {
                item.IsSelected = true;
                Items.Add(item);
            }

            // Item is set only when exactly one entry is selected. Take(2) stops the count after a
            // second one.
            Item = Items.Take(2).Count() == 1
                ? Items.Single()
                : null;

            OnSelectionChanged();
        }
    }

    /// <summary>
    /// Refreshes the properties panel only while it is shown, then raises a change notification for
    /// each bound property before the SelectionChanged event.
    /// </summary>
    private void OnSelectionChanged()
    {
        if (_browser.ItemProperties.IsVisible)
        {
            _browser.ItemProperties.Refresh();
        }

        OnPropertyChanged("HasSelection");
        OnPropertyChanged(nameof(StatusText));

        OnPropertyChanged(nameof(HasSelectedSize));
        OnPropertyChanged(nameof(SelectedSizeText));

        OnPropertyChanged(nameof(Items));

        // notify listeners
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void ForceUpdate(BrowserItemViewModel selectedItem)
    {
        // Items is emptied yet Item is set, so HasSelection is false while Item is non-null.
        // Notifications go through Task.Run without being awaited, so they may run after this
        // method returns.
        Items.Clear();
        Item = selectedItem;
        Task.Run(OnSelectionChanged);
    }

    public void Clear()
    {
        // Unlike ForceUpdate, this raises its notifications synchronously on the caller's thread.
        Items.Clear();
        Item = null;
        OnSelectionChanged();
    }
}
