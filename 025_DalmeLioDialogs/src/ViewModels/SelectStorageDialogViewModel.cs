/*
 * Lets the user choose one storage account from AccountsProvider. The constructor wraps each
 * account that passes the optional filter (null keeps all of them) in a view model. SelectedItem
 * enables Select, and Enter and Esc map to Select and Cancel. A true close leaves the choice in
 * SelectedItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using NeatView.Misc;
using NeatView.ViewModels;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Dialogs.Views;

namespace DalmeLio.Dialogs.ViewModels
{
	public class SelectStorageDialogViewModel : DialogViewModel<SelectStorageDialog>
	{
		private StorageAccountViewModel selectedItem;
		private List<StorageAccountViewModel> items;

		public SelectStorageDialogViewModel(Func<AccountBase, bool> filter = null)
		{
			// The list is built once here, so accounts added while the dialog is open are not
			// shown.
			this.Items = AccountsProvider.Instance.Accounts
				.Where(i => filter == null || filter(i))
				.Select(i => new StorageAccountViewModel(i)).ToList();
		}

		public List<StorageAccountViewModel> Items { get => items; private set => items = value; }
		public StorageAccountViewModel SelectedItem
		{
			get => selectedItem;
			set
			{
				// object.Equals handles null on either side, so clearing an already empty
				// selection raises nothing.
				if (object.Equals(value, selectedItem))
					return;

				selectedItem = value;
				RaisePropertyChanged(nameof(SelectedItem));
			}
		}

		public override string Title { get => Core.Localization.Loc.Get("Select Storage Account"); }

		protected override ICommand EnterCommand { get => SelectCommand; }

		protected override ICommand EscCommand { get => CancelCommand; }

		public ICommand SelectCommand { get => new DelegateCommand(SelectRequest, CanSelect); }

		public ICommand CancelCommand { get => new DelegateCommand(CancelRequest); }

		private void SelectRequest() => CloseDialog(true);

		/// <summary>
		/// Counts as focused only while keyboard focus is inside the dialog's view.
		/// </summary>
		protected override bool IsFocused() => Dialog.IsKeyboardFocusWithin;

		private bool CanSelect() => SelectedItem != null;

		private void CancelRequest() => CloseDialog(false);
	}
}
