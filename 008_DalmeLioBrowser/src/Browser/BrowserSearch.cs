/*
 * Drives the browser's search box: the bound query either filters the current folder's items
 * locally through ApplySearchQuery or, on Enter, hands off to the browser for a full search. Each
 * non-empty edit stamps _changedAt and starts two delayed tasks that read it later: a debounced
 * refresh of the items view after one second and a popup hide after three seconds. The text box
 * and popup are captured from their Loaded events, so the popup must have loaded before the query
 * is first set. The browser calls RefreshProperties when the current folder changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalmeLio.Browser.Controls;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using NeatView.Misc;

namespace DalmeLio.Browser.Browser;

public class BrowserSearch : GalaSoft.MvvmLight.ViewModelBase
{
    private readonly BrowserViewModel _browser;

    /// <summary>
    /// Time of the latest non-empty edit. Both delayed tasks compare against it, and
    /// RefreshWithDelay resets it to null once it has refreshed.
    /// </summary>
    private string? _searchQuery;
    private DateTime? _changedAt;
    private SearchPopup? _searchPopup;
    private bool _isDisabled;
    private TextBox? _textBox;

    public BrowserSearch(BrowserViewModel browser)
    {
        _browser = browser;
    }

    public ICommand SearchBoxKeyDownCommand =>
        new DelegateCommand<KeyEventArgs>(OnSearchBoxKeyDown);
    public ICommand SearchBoxLoadedCommand =>
        new DelegateCommand<RoutedEventArgs>(OnSearchBoxLoaded);

    private void OnSearchBoxLoaded(RoutedEventArgs obj)
    {
        _textBox = obj.OriginalSource as TextBox;
    }

    public ICommand FocusSearchBoxCommand => new DelegateCommand(OnFocusSearchBox);
    public ICommand OpenAdvancedSearchCommand => new DelegateCommand(() => { _browser.OnAdvancedSearch(); });
    public ICommand PopupLoadedCommand => new DelegateCommand<RoutedEventArgs>(OnPopupLoaded);
    public string? SearchQuery
    {
        get => _searchQuery;
        set
        {
            if (_searchQuery == value)
                return;

            _searchQuery = value;
            RaisePropertyChanged(() => SearchQuery);
            RaisePropertyChanged(() => HasSearchQuery);

            // Clearing skips the debounce: the view refreshes at once so all items reappear, and
            // the popup is hidden.
            if (!HasSearchQuery)
            {
                _browser?.Content?.ItemsView.Refresh();
                _searchPopup!.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            _changedAt = DateTime.Now;

            RefreshWithDelay();
            ShowTooltip();
        }
    }

    public bool HasSearchQuery => !string.IsNullOrEmpty(SearchQuery);

    /// <summary>
    /// Names the folder when its API can search within a folder, otherwise the account, each passed
    /// to Utils.EnsureTrailingDots with a limit of 15. With no account in reach it falls back to
    /// the plain search text.
    /// </summary>
    public string SearchWatermark
    {
        get
        {
            var currentFolder = _browser?.Content?.CurrentFolder;
            if (currentFolder?.Account == null)
            {
                return Loc.Get("Search");
            }

            var api = ApiProvider.GetApi(currentFolder.Account);
            if (api.SupportSearchWithinFolder)
            {
                return Loc.Get("SearchOn", Utils.EnsureTrailingDots(currentFolder.Name, 15));
            }

            return Loc.Get("SearchOn",
                Utils.EnsureTrailingDots(currentFolder.Account.Title, 15));
        }
    }

    private void OnPopupLoaded(RoutedEventArgs obj)
    {
        _searchPopup = obj.Source as SearchPopup;
    }

    public void RefreshProperties()
    {
        RaisePropertyChanged(() => SearchWatermark);

        // Leaving a search results folder drops the query, so the old filter does not carry into
        // the new folder.
        if (_browser.Content.CurrentFolder is not SearchResultsFolderViewModel)
        {
            SearchQuery = null;
        }
    }

    private void OnSearchBoxKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            if (string.IsNullOrEmpty(SearchQuery))
                return;

            // Enter runs a full search only for a non-empty query. Handled is set only then, so
            // other keys and an empty Enter pass through.
            _browser.OnSearch(SearchQuery!);
            e.Handled = true;
        }
    }

    bool IsSearchResultsFolder => _browser.Content.CurrentFolder is SearchResultsFolderViewModel;

    /// <summary>
    /// True when the query filters the current folder locally rather than showing results that a
    /// search already returned.
    /// </summary>
    public bool IsFilteredResults => !IsSearchResultsFolder && HasSearchQuery;

    public bool IsDisabled
    {
        get => _isDisabled;
        set
        {
            if (value == _isDisabled) return;
            _isDisabled = value;
            RaisePropertyChanged(nameof(IsDisabled));
        }
    }

    /// <summary>
    /// Filter predicate for the items view. Inside a search results folder every item passes.
    /// Otherwise an item passes when its name contains the query, ignoring case, and a null name
    /// never matches.
    /// </summary>
    public bool ApplySearchQuery(BrowserItemViewModel item)
    {
        if (IsSearchResultsFolder)
        {
            // we already have results
            return true;
        }

        if (item.Name == null)
        {
            return false;
        }

        return CommonHelper.ContainsCaseInsensitive(item.Name, _browser.Search.SearchQuery!);
    }

    private async void ShowTooltip()
    {
        // Shown on every edit. For example, with edits at 0 ms and 2000 ms, the first task wakes
        // at 3000 ms, sees 1000 ms since the last edit, and leaves the popup visible. The second
        // task wakes at 5000 ms, sees 3000 ms, and hides it.
        _searchPopup!.Visibility = System.Windows.Visibility.Visible;
        await Task.Delay(3000);
        var now = DateTime.Now;
        if ((now - (_changedAt ?? DateTime.MinValue)).TotalMilliseconds > 1500)
        {
            GuiUtils.Invoke(() =>
            {
                _searchPopup.Visibility = System.Windows.Visibility.Collapsed;
            }, true);
        }
    }

    private void OnFocusSearchBox()
    {
        _textBox?.Focus();
    }

    private async void RefreshWithDelay()
    {
        // Each edit schedules a check, but only a task that finds more than a second since the
        // newest edit refreshes. For example, with edits at 0 ms and 400 ms, the first task wakes
        // at 1000 ms with 600 ms elapsed and does nothing. The second wakes at about 1400 ms and
        // refreshes.
        await Task.Delay(1000);

        if (_changedAt != null)
        {
            var now = DateTime.Now;
            var timeSpan = now - _changedAt;
            if (timeSpan!.Value.TotalMilliseconds > 1000)
            {
                // Cleared so that any task waking later sees null and does not refresh again.
                _changedAt = null;

                if (_browser.Content?.CurrentFolder?.Account != null)
                {
                    _browser?.Content?.ItemsView.Refresh();
                }
            }
        }
    }
}
