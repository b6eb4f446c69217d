/*
 * Shows a dropdown list of notes that can be filtered, grouped and sorted, and keeps the chosen
 * note in SelectedNote. Items from ItemsSource are copied into a private collection whose default
 * view carries the category and search filter, the grouping by Category and the sort order.
 * Changes to the source collection, or to a note's Category, Name or Created, rebuild or refresh
 * that view. SyncSelection mirrors SelectedNote into the list only while the note is visible, and
 * a flag stops the list's own selection event from echoing back. The header's title and category
 * text widths are capped in MeasureOverride, using widths recorded when the header button resizes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using DalmeLio.Core.Localization;
using DalmeLio.ViewModels.Notes;
using DalmeLio.Models;
using NeatView.Misc;
using Key = System.Windows.Input.Key;

namespace Views;

internal sealed partial class NotesView : UserControl
{
	/// <summary>
	/// Local copy of the ItemsSource items. The view filters, sorts and groups this copy, so
	/// ItemsSource only has to be enumerable. RefreshItems rebuilds it in full.
	/// </summary>
	private readonly System.Collections.ObjectModel.ObservableCollection<NoteViewModel> _allNotes;
	/// <summary>
	/// Default view over _allNotes. The filter, grouping and sort descriptions are attached here,
	/// and it is exposed as FilteredItems.
	/// </summary>
	private readonly ICollectionView _filteredNotes;
	/// <summary>
	/// True only while SyncSelection writes NotesList.SelectedItem, so OnNotesSelectionChanged
	/// ignores that change instead of writing SelectedNote back and closing the popup.
	/// </summary>
	private bool _suppressSelection;
    /// <summary>
    /// Header measurements. _currentAvailableWidth is the header width not used by the title text,
    /// and _currentMinWidth is ActionButton's width minus ButtonPanel's width. Both start as fixed
    /// guesses and are replaced in OnHeaderButtonSizeChanged.
    /// </summary>
    private double _currentAvailableWidth = 300,
        _currentMinWidth = 54;

	public NotesView()
	{
		InitializeComponent();
		_allNotes = new();
		// InitializeComponent has already run, so property callbacks fired by XAML reach
		// RefreshView and SyncSelection while _filteredNotes is still null; both methods guard
		// against this.
		_filteredNotes = CollectionViewSource.GetDefaultView(_allNotes);
		_filteredNotes.Filter = NoteFilter;
		_filteredNotes.GroupDescriptions.Add(new PropertyGroupDescription(nameof(NoteViewModel.Category)));
		FilteredItems = _filteredNotes;
		DropdownPopup.Opened += OnPopupOpened;
        // Clearing the search on close means the next opening shows every note in the selected
        // category again.
        DropdownPopup.Closed += (_, _) => SearchText = null;
	}

	public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
		nameof(ItemsSource),
		typeof(IEnumerable<NoteViewModel>),
		typeof(NotesView),
		new(null, OnItemsSourceChanged));

	public static readonly DependencyProperty FilteredItemsProperty = DependencyProperty.Register(
		nameof(FilteredItems),
		typeof(ICollectionView),
		typeof(NotesView),
		new(null, null));

	public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register(
		nameof(Categories),
		typeof(ObservableCollection<string>),
		typeof(NotesView),
		new(null, null));

	/// <summary>
	/// The default is the same key that ReloadItems puts first in Categories and that NoteFilter
	/// treats as "no category filter".
	/// </summary>
	public static readonly DependencyProperty SelectedCategoryProperty = DependencyProperty.Register(
		nameof(SelectedCategory),
		typeof(string),
		typeof(NotesView),
		new("Quicknotes_FilterCategoryAll", OnFiltersChanged));

	public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
		nameof(SearchText),
		typeof(string),
		typeof(NotesView),
		new(null, OnFiltersChanged));

	/// <summary>
	/// Two-way by default, so a pick in the list reaches a bound view model without the binding
	/// having to say so.
	/// </summary>
	public static readonly DependencyProperty SelectedNoteProperty = DependencyProperty.Register(
		nameof(SelectedNote),
		typeof(NoteViewModel),
		typeof(NotesView),
		new FrameworkPropertyMetadata(
			null,
			FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
			OnSelectedNoteChanged));

	public static readonly DependencyProperty OpenInNewTabCommandProperty = DependencyProperty.Register(
		nameof(OpenInNewTabCommand),
		typeof(ICommand),
		typeof(NotesView),
		new(null, null));

	public static readonly DependencyProperty RemoveCommandProperty = DependencyProperty.Register(
		nameof(RemoveCommand),
		typeof(ICommand),
		typeof(NotesView),
		new(null, null));

	public static readonly DependencyProperty RenameCommandProperty = DependencyProperty.Register(
		nameof(RenameCommand),
		typeof(ICommand),
		typeof(NotesView),
		new(null, null));

	public static readonly DependencyProperty SortByProperty = DependencyProperty.Register(
		nameof(SortBy),
		typeof(NotesSortBy),
		typeof(NotesView),
		new(NotesSortBy.CreationDate, OnSortByChanged));

    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is not NotesView control)
			return;
		// Detaching from the old collection stops a replaced source from still triggering rebuilds
		// of this control.
		if (e.OldValue is INotifyCollectionChanged oldCollection)
			oldCollection.CollectionChanged -= control.OnItemsCollectionChanged;
		if (e.NewValue is INotifyCollectionChanged newCollection)
			newCollection.CollectionChanged += control.OnItemsCollectionChanged;
		control.ApplySort(control.SortBy);
        control.RefreshItems();
	}

	/// <summary>
	/// Any add, remove or reset rebuilds the whole local copy rather than applying the change item
	/// by item.
	/// </summary>
	private void OnItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => RefreshItems();

	public IEnumerable<NoteViewModel>? ItemsSource
	{
		get => (IEnumerable<NoteViewModel>?)GetValue(ItemsSourceProperty);
		set => SetValue(ItemsSourceProperty, value);
	}

	public ICollectionView FilteredItems
	{
		get => (ICollectionView)GetValue(FilteredItemsProperty);
		private set => SetValue(FilteredItemsProperty, value);
	}

	public ObservableCollection<string> Categories
	{
		get => (ObservableCollection<string>)GetValue(CategoriesProperty);
		private set => SetValue(CategoriesProperty, value);
	}

	public string? SelectedCategory
	{
		get => (string?)GetValue(SelectedCategoryProperty);
		set => SetValue(SelectedCategoryProperty, value);
	}

	public string? SearchText
	{
		get => (string?)GetValue(SearchTextProperty);
		set => SetValue(SearchTextProperty, value);
	}

	private static void OnSelectedNoteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is not NotesView control)
			return;
		control.SyncSelection();
		// Continues only when a note was deselected (old value set, new value null), and then only
		// if the filtered view still has at least one note.
		if (e.NewValue != null || e.OldValue == null)
			return;
        var notes = control._filteredNotes;
		var selectedNote = notes?.Cast<NoteViewModel>().FirstOrDefault();
		if (selectedNote == null)
			return;
		// Deferred through the dispatcher so the focus and scroll work in FocusFirstItem runs
		// after this property change has finished.
		control.Dispatcher.BeginInvoke(() => control.FocusFirstItem());
	}

	public NoteViewModel? SelectedNote
    {
		get => (NoteViewModel?)GetValue(SelectedNoteProperty);
		set => SetValue(SelectedNoteProperty, value);
	}

	public ICommand? OpenInNewTabCommand
    {
		get => (ICommand?)GetValue(OpenInNewTabCommandProperty);
		set => SetValue(OpenInNewTabCommandProperty, value);
	}

	public ICommand? RemoveCommand
    {
		get => (ICommand?)GetValue(RemoveCommandProperty);
		set => SetValue(RemoveCommandProperty, value);
	}

	public ICommand? RenameCommand
    {
		get => (ICommand?)GetValue(RenameCommandProperty);
		set => SetValue(RenameCommandProperty, value);
	}

	private static void OnSortByChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		=> (d as NotesView)?.ApplySort((NotesSortBy)e.NewValue);

	public NotesSortBy SortBy
    {
		get => (NotesSortBy)GetValue(SortByProperty);
		set => SetValue(SortByProperty, value);
	}

	protected override Size MeasureOverride(Size constraint)
	{
        // With unbounded width there is nothing to share out, so the existing max widths are kept.
        if (!double.IsInfinity(constraint.Width))
        {
            if (CategoryText.Visibility == Visibility.Visible)
            {
                var categoryWidth = CategoryText.ActualWidth + CategoryText.Margin.Left;
                // Example: constraint 400, _currentAvailableWidth 300, category 56 plus margin 4
                // gives 400 - (300 - 60) = 160 available; the cap is min(150, 64) = 64, and 160 -
                // 40 - 4 = 116 does not lower it, so MaxWidth is 64. Below 40 the category is
                // squeezed to 0.
                var availableWidth = constraint.Width - (_currentAvailableWidth - categoryWidth);
                var maxWidth = Math.Min(150, availableWidth * 0.40);
                maxWidth = Math.Min(maxWidth, availableWidth - 40 - /* allow space for at least `40` width title text */ CategoryText.Margin.Left);
                CategoryText.MaxWidth = maxWidth < 40 ? 0 : maxWidth;
            }
            // With the same numbers the title gets max(40, 400 - 300) = 100, and it never gets
            // less than 40.
            TitleText.MaxWidth = Math.Max(40, constraint.Width - _currentAvailableWidth);
        }
        return base.MeasureOverride(constraint);
	}

    private void OnHeaderButtonSizeChanged(object sender, SizeChangedEventArgs e)
    {
        var groupActualWidth = ButtonPanel.ActualWidth;
        var buttonActualWidth = ActionButton.ActualWidth;
        // The offset is recorded only once the group has been laid out and while the button is
        // narrower than the whole control, that is, not stretched to full width.
        if (groupActualWidth > 0 && buttonActualWidth < this.ActualWidth - 0.5)
        {
            _currentMinWidth = buttonActualWidth - groupActualWidth;
        }
        // Example: button 200, group 180, title 100 gives _currentMinWidth 20 and availableWidth
        // 180 - 100 + 20 = 100, the non-title part of the button.
        var availableWidth = groupActualWidth - TitleText.ActualWidth + _currentMinWidth;
        // Non-positive results and changes under half a pixel are ignored, so sub-pixel jitter
        // does not set off another measure pass on every resize.
        if (availableWidth <= 0 || Math.Abs(availableWidth - _currentAvailableWidth) < 0.5)
            return;
        _currentAvailableWidth = availableWidth;
        InvalidateMeasure();
    }

    private void ApplySort(NotesSortBy sortBy)
	{
		// SortDescriptions accumulate, so the old keys are cleared before the new set is added.
		_filteredNotes.SortDescriptions.Clear();
		_filteredNotes.SortDescriptions.Add(new SortDescription(nameof(NoteViewModel.Category), ListSortDirection.Ascending));
		// Category stays the primary key so the groups remain together; the chosen date orders
		// each group, newest first, and the title breaks ties.
		var dateMember = sortBy == NotesSortBy.LastModificationDate
			? nameof(NoteViewModel.Updated)
			: nameof(NoteViewModel.Created);
		_filteredNotes.SortDescriptions.Add(new SortDescription(dateMember, ListSortDirection.Descending));
		_filteredNotes.SortDescriptions.Add(new SortDescription(nameof(NoteViewModel.Name), ListSortDirection.Descending));
		RefreshView();
	}

	/// <summary>
	/// Localized display text for the "all categories" key held in Categories and SelectedCategory.
	/// </summary>
	public string AllCategoryLabel => Loc.Get("Quicknotes_FilterCategoryAll");

    /// <summary>
    /// A new command is created on every read. It only closes the dropdown.
    /// </summary>
    public ICommand ClosePopupCommand => new DelegateCommand(() => DropdownPopup.IsOpen = false);

    /// <summary>
    /// Remembers the selected note's Id before the copy is cleared, then selects the note with the
    /// same Id in the new items. That may be a different instance, and the result is null if the
    /// note is gone. With no prior selection, SelectedNote is left alone.
    /// </summary>
    private void RefreshItems()
    {
        var selectedNoteId = SelectedNote?.Id;
        // Every old note is unhooked first, so a note that is still present does not get a second
        // handler when it is added again.
        foreach (var note in _allNotes)
		    note.PropertyChanged -= OnNotePropertyChanged;
        _allNotes.Clear();
        if (ItemsSource != null)
        {
			foreach (var note in ItemsSource)
			{
                _allNotes.Add(note);
                note.PropertyChanged += OnNotePropertyChanged;
            }
        }
        ReloadItems();
		RefreshView();
        if (selectedNoteId != null)
        {
            SelectedNote = _allNotes.FirstOrDefault(n => n.Id == selectedNoteId);
        }
    }

	private void ReloadItems()
	{
		// Example: categories "Work", "", "Home", "Work" become ["Quicknotes_FilterCategoryAll",
		// "Home", "Work"]. Empty and null categories are left out, and Distinct compares
		// case-sensitively.
		var categories = _allNotes
			.Where(n => !string.IsNullOrEmpty(n.Category))
			.Select(n => n.Category!)
			.Distinct()
			.OrderBy(n => n)
			.ToList();
		// A new collection replaces Categories each time instead of editing the existing one in
		// place.
		Categories = new(new[] { "Quicknotes_FilterCategoryAll" }.Concat(categories));
	}

	private void OnNotePropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// A category change can add or remove a group and a list entry, so the categories are
		// rebuilt before the view is refreshed.
		if (e.PropertyName == nameof(NoteViewModel.Category))
		{
            ReloadItems();
			RefreshView();
		}
		else if (e.PropertyName == nameof(NoteViewModel.Name) ||
				 e.PropertyName == nameof(NoteViewModel.Created))
		{
			RefreshView();
		}
	}

	/// <summary>
	/// Example: SelectedCategory "work" matches a note in "Work" (case is ignored), and SearchText
	/// " meet " is trimmed to "meet" and matches "Team meeting". A note with a null Name fails any
	/// non-empty search.
	/// </summary>
	private bool NoteFilter(object item)
    {
        if (item is not NoteViewModel note)
            return false;
        var selectedCategory = SelectedCategory;
        if (!string.IsNullOrEmpty(selectedCategory) && selectedCategory != "Quicknotes_FilterCategoryAll" &&
            !string.Equals(note.Category, selectedCategory, StringComparison.OrdinalIgnoreCase))
            return false;
        var filter = SearchText?.Trim();
        return string.IsNullOrEmpty(filter) ||
               (note.Name?.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) ?? -1) >= 0;
    }

	/// <summary>
	/// Shared by SelectedCategory and SearchText: either change re-runs the filter over every note.
	/// </summary>
	private static void OnFiltersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as NotesView)?.RefreshView();

	private void RefreshView()
    {
        if (_filteredNotes == null)
            return;
        _filteredNotes.Refresh();
        // A refresh can filter out the selected note, so the list selection is re-synced
        // afterwards.
        SyncSelection();
    }

	private void SyncSelection()
	{
        if (_filteredNotes == null || NotesList == null)
            return;
		// If SelectedNote is filtered out, the list shows no selection, but SelectedNote itself is
		// kept.
		var target = SelectedNote != null && _filteredNotes.Contains(SelectedNote) ? SelectedNote : null;
		if (NotesList.SelectedItem == target)
			return;
		// The flag is set around the assignment and cleared in finally, so an exception cannot
		// leave selection events ignored for good.
		_suppressSelection = true;
		try
		{
			NotesList.SelectedItem = target;
		}
		finally
		{
			_suppressSelection = false;
		}
	}

	private void OnNotesListBoxPreviewKeyDown(object sender, KeyEventArgs e)
	{
		switch (e.Key)
		{
			case Key.Return:
			{
				// Return picks the first note in view order, which is the first group after
				// sorting. The key is marked handled even when the list is empty.
				var firstNote = _filteredNotes.Cast<NoteViewModel>().FirstOrDefault();
				if (firstNote != null)
				{
					SelectedNote = firstNote;
					DropdownPopup.IsOpen = false;
				}
				e.Handled = true;
				break;
			}
			case Key.Escape:
			{
				// Escape works in two steps: it clears a non-empty search first, and only the next
				// press closes the popup.
				if (!string.IsNullOrEmpty(SearchText))
					SearchText = null;
				else
					DropdownPopup.IsOpen = false;
				e.Handled = true;
				break;
			}
		}
	}

	/// <summary>
	/// Loaded priority waits until the popup content is laid out, so scrolling and focusing the
	/// search box can succeed.
	/// </summary>
	private void OnPopupOpened(object? sender, EventArgs e)
        => Dispatcher.BeginInvoke(FocusFirstItem, System.Windows.Threading.DispatcherPriority.Loaded);

	/// <summary>
	/// Re-syncs the list, scrolls the selected note into view if there is one, then puts keyboard
	/// focus in the search box.
	/// </summary>
	private void FocusFirstItem()
    {
        SyncSelection();
        if (NotesList.SelectedItem != null)
            NotesList.ScrollIntoView(NotesList.SelectedItem);
        SearchBox.Focus();
    }

    private void OnNotesSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores changes made by SyncSelection and pure deselections, so only a user's pick sets
        // SelectedNote and closes the popup.
        if (_suppressSelection || e.AddedItems.Count == 0)
            return;
        if (e.AddedItems[0] is not NoteViewModel note)
            return;
        SelectedNote = note;
        DropdownPopup.IsOpen = false;
    }
}
