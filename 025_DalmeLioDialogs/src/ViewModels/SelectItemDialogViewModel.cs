/*
 * Lets the user pick files or folders by hosting a browser view model inside this dialog, with the
 * allowed kinds set by ItemSelectionMode flags. The constructor routes the browser's selection
 * changes and double-clicks to this dialog and installs a filter that decides which entries are
 * listed. OnLoaded shows the browser in the dialog's overlay and applies the multi-select and
 * search settings. CanSelect() both gates SelectCommand and refreshes the status text, and when
 * nothing is selected the current folder counts as the selection. Each select path stores
 * SelectedItems and closes both dialogs; OnClosing unhooks the handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Core;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.Views;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels
{
	public class SelectItemDialogViewModel : DialogViewModel<SelectItemDialog>
	{
		/// <summary>
		/// The constructor changes this browser's selection mode, filter, tree view and settings
		/// flag, so it should be one made for this dialog.
		/// </summary>
		private readonly BrowserViewModel browserViewModel;
		/// <summary>
		/// Set only by the two SelectRequest overloads, so it stays null when the dialog is
		/// cancelled.
		/// </summary>
		public List<BrowserItemViewModel> SelectedItems;
		private readonly ItemSelectionMode mode;
		private readonly string title;
		private string selectionInfo;
		private bool disableSearch;
		/// <summary>
		/// Applied in CanSelect() to every item of the current selection, not to the listing
		/// filter.
		/// </summary>
		private Func<BrowserItemViewModel, bool> canSelectPredicate;

		public SelectItemDialogViewModel(BrowserViewModel browserViewModel, ItemSelectionMode mode, string title = null)
		{
			this.mode = mode;
			this.title = title;
			this.browserViewModel = browserViewModel;
			this.browserViewModel.ItemSelectionMode = mode;
			// These two handlers are removed again in OnClosing.
			this.browserViewModel.Selection.SelectionChanged += OnSelectionChanged;
			this.browserViewModel.OnDoubleClickCallback += SelectRequest;
			// Binds the CanSelect(object) overload, which decides which entries are listed at all.
			this.browserViewModel.Content.SetFilter(CanSelect);
			this.browserViewModel.Window.HideTreeView();
			this.browserViewModel.Window.PreventSettingsUpdate = true;
		}

		/// <summary>
		/// Read only in OnLoaded, so it must be set before the dialog loads.
		/// </summary>
		public bool DisableSearch
		{
			get => disableSearch;
			set => disableSearch = value;
		}

		/// <summary>
		/// Gets or sets a predicate to determine if the item can be selected.
		/// </summary>
		public Func<BrowserItemViewModel, bool> CanSelectPredicate
		{
			get => canSelectPredicate;
			set => canSelectPredicate = value;
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			// Makes WPF re-evaluate CanExecute, so the Select button follows the browser's
			// selection.
			CommandManager.InvalidateRequerySuggested();
		}

		public override string Title { get => title ?? Loc.Get("Select Item"); }

		public BrowserItemViewModel CurrentFolder { get => browserViewModel.Content.CurrentFolder; }

		protected override ICommand EscCommand { get => CancelCommand; }

		/// <summary>
		/// A new command is built on every read, with CanSelect() as its CanExecute.
		/// </summary>
		public ICommand SelectCommand { get => new DelegateCommand(SelectRequest, CanSelect); }

		public ICommand CancelCommand { get => new DelegateCommand(CancelRequest); }

		public string SelectionStatusText
		{
			get => selectionInfo;
			private set
			{
				// CanSelect() assigns this on every evaluation, so the check keeps repeated values
				// from raising notifications.
				if (value == selectionInfo)
					return;

				selectionInfo = value;
				RaisePropertyChanged(nameof(SelectionStatusText));
			}
		}

		protected override Task OnLoaded()
		{
			Dialog.subDialogOverlay.ShowStaticDialog(this.browserViewModel, true, null);
			if ((mode & ItemSelectionMode.DisableMultiSelect) == ItemSelectionMode.DisableMultiSelect)
				this.browserViewModel.Window.DisableMultiSelect();

			this.browserViewModel.Search.IsDisabled = DisableSearch;
			return Task.CompletedTask;
		}

		protected override async Task OnClosing(CancelEventArgs args)
		{
			this.browserViewModel.Selection.SelectionChanged -= OnSelectionChanged;
			this.browserViewModel.OnDoubleClickCallback -= SelectRequest;
			// Also closes the hosted browser's own dialog.
			await ((DialogViewModel)browserViewModel).CloseDialog(true);
		}

		/// <summary>
		/// The rules run in order, and the first one that fails clears the status text and returns
		/// false. For example, without the Directories flag, a selection of one folder and one file
		/// fails at the first rule.
		/// </summary>
		private bool CanSelect()
		{
			var list = GetSelected();
			if (!mode.HasFlag(ItemSelectionMode.Directories))
			{
				if (list.Any(i => i.IsDirectory))
				{
					SelectionStatusText = string.Empty;
					return false;
				}
			}

			if (!mode.HasFlag(ItemSelectionMode.Files))
			{
				if (list.Any(i => !i.IsDirectory))
				{
					SelectionStatusText = string.Empty;
					return false;
				}
			}

			if (mode.HasFlag(ItemSelectionMode.DisableMultiSelect) && list.Count > 1)
			{
				SelectionStatusText = string.Empty;
				return false;
			}

			if (CanSelectPredicate != null && list.Any(i => !CanSelectPredicate(i)))
			{
				SelectionStatusText = string.Empty;
				return false;
			}

			// Three selected items give "3 items have been selected".
			if (list.Count > 1)
			{
				SelectionStatusText = Loc.Get("{0} items have been selected", list.Count);
			}
			else if (list.Count == 1)
			{
				SelectionStatusText = Describe(list[0]);
			}
			else
			{
				SelectionStatusText = string.Empty;
			}

			// The list is empty only when nothing is selected and there is no usable current
			// folder to fall back on.
			return list.Any();
		}

		private string Describe(BrowserItemViewModel item)
		{
			// Encrypted folders are checked before IsDirectory so they get their own wording.
			if (item.Type == Core.Models.StorageEntryType.EncryptedFolder)
				return Loc.Get("“{0}” is an encrypted folder", item.Name);
			if (item.IsDirectory)
				return Loc.Get("“{0}” is a folder", item.Name);

			return Loc.Get("“{0}” is a file", item.Name);
		}

		private List<BrowserItemViewModel> GetSelected()
		{
			var list = browserViewModel.Selection.Items.ToList();
			// An empty selection falls back to the current folder, unless there is none or its ID
			// is "new-destination".
			if (!list.Any() && browserViewModel.Content.CurrentFolder != null && browserViewModel.Content.CurrentFolder.ID != "new-destination")
			{
				list.Add(browserViewModel.Content.CurrentFolder);
			}

			return list;
		}

		/// <summary>
		/// Used by SelectCommand, so it takes the selection with the current-folder fallback.
		/// </summary>
		private void SelectRequest()
		{
			SelectedItems = GetSelected();
			((DialogViewModel)browserViewModel).CloseDialog(true);
			CloseDialog(true);
		}

		/// <summary>
		/// On double-click, exactly the clicked item is taken, without running the CanSelect()
		/// checks.
		/// </summary>
		private void SelectRequest(BrowserItemViewModel item)
		{
			SelectedItems = new List<BrowserItemViewModel>() { item };
			((DialogViewModel)browserViewModel).CloseDialog(true);
			CloseDialog(true);
		}

		private bool CanSelect(object arg)
		{
			var itemVM = (BrowserItemViewModel)arg;

			// Dummy mode lists every entry.
			if (mode == ItemSelectionMode.Dummy)
				return true;

			// Files are listed only when ShowFiles is set.
			if (!itemVM.IsDirectory && !mode.HasFlag(ItemSelectionMode.ShowFiles))
				return false;

			// Entries whose account id is 1000 are hidden when DisableVideos is set.
			if (itemVM.Model.AccountId == 1000 && (mode & ItemSelectionMode.DisableVideos) == ItemSelectionMode.DisableVideos)
				return false;

			// With Files off, encrypted folders are left out of the listing, while plain folders
			// stay listed so the user can browse and pick them.
			if (itemVM.Model.IsDirectory && itemVM.Model.Type == Core.Models.StorageEntryType.EncryptedFolder && !mode.HasFlag(ItemSelectionMode.Files))
				return false;

			return true;
		}

		private void CancelRequest()
		{
			CloseDialog(false);
		}
	}
}
