/*
 * Lets the user choose which of the given browser items to search. The selection lives in the
 * dialog's results list box; Search closes the dialog and passes the selected items to
 * OnStartSearch. Enter maps to Search and Escape maps to Cancel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.Views;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels
{
    public class SearchDialogViewModel : DialogViewModel<SearchDialog>
    {
        public delegate void SearchDelegate(List<BrowserItemViewModel> accounts);

        public SearchDelegate OnStartSearch;

        private readonly List<BrowserItemViewModel> _accounts;

        public SearchDialogViewModel(List<BrowserItemViewModel> accounts)
        {
            _accounts = accounts;
        }

        protected override ICommand EscCommand => Cancel;

        protected override ICommand EnterCommand => Search;

        public ICommand SelectAll => new DelegateCommand(SelectAllItems);

        public ICommand SelectNone => new DelegateCommand(SelectNoItems);

        public ICommand Cancel => new DelegateCommand(CancelSearch);

        public ICommand Search => new DelegateCommand(PerformSearch, CanSearch);

        public List<BrowserItemViewModel> Accounts => _accounts;

        /// <summary>
        /// The list box selection is read afresh on every access, so this needs the dialog to
        /// exist.
        /// </summary>
        public List<BrowserItemViewModel> SelectedAccounts => Enumerable.ToList(Enumerable.Cast<BrowserItemViewModel>((System.Collections.IEnumerable)base.Dialog.resultsListBox.SelectedItems));

        public override string Title => Loc.Get("Search");

        public override object Icon => FlatIcon.Get("fa-search");

        private void CancelSearch()
        {
            CloseDialog(result: false);
        }

        private void PerformSearch()
        {
            // The dialog is closed with a true result and then subscribers receive the selection.
            // If OnStartSearch is unassigned, only the close happens.
            CloseDialog(result: true);
            OnStartSearch?.Invoke(SelectedAccounts);
        }

        private void SelectAllItems()
        {
            base.Dialog.resultsListBox.SelectAll();
        }

        private void SelectNoItems()
        {
            base.Dialog.resultsListBox.UnselectAll();
        }

        protected override bool IsFocused()
        {
            return base.Dialog.IsKeyboardFocusWithin;
        }

        private bool CanSearch()
        {
            // Without a dialog, the lifted comparison of null with 0 is false. Search is therefore
            // disabled then, and also until at least one item is selected.
            return base.Dialog?.resultsListBox.SelectedItems.Count > 0;
        }
    }
}
