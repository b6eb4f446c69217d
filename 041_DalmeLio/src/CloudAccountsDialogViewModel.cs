/*
 * Backs a dialog that lists cloud storage accounts from the shared CloudBrowserViewModel and lets
 * the user select, open, reorder, add and re-authorize them and see their storage quotas. Choosing
 * an item pushes it into the browser's selection, and a delayed check then hides the properties
 * panel if nothing is selected. Opening navigates the browser and holds the account in
 * CurrentlyOpeningAccount until navigation ends. Credential editing runs a wizard on a copy of the
 * account and then refreshes that account's quota view model. Closing drops trigger subscriptions,
 * clears the selection and disposes every quota view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using App.Views;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.ViewModels.Wizards;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.ViewModels.Browser;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

internal sealed class CloudAccountsDialogViewModel : DialogViewModel<CloudAccountsDialogView>
{
	private readonly BrowserItemMenuViewModel _itemMenu;

	private readonly CloudBrowserViewModel _browser;

	private BrowserItemViewModel _selectedItem;

	private BrowserItemViewModel _currentlyOpeningAccount;

	private List<StorageQuotaViewModel> _storageInfoViewModels = new List<StorageQuotaViewModel>();

	public CloudAccountsDialogViewModel(BrowserItemMenuViewModel itemMenu, CloudBrowserViewModel browser)
	{
		_itemMenu = itemMenu;
		_browser = browser;
	}

	/// <summary>
	/// A new CompositeCollection is built on every read: the browser's items, then one trailing
	/// ReadOnlyBrowserItemViewModel entry that can never become the selection.
	/// </summary>
	public CompositeCollection Items => new CompositeCollection
	{
		new CollectionContainer
		{
			Collection = Browser.Content.Items
		},
		new ReadOnlyBrowserItemViewModel()
	};

	public BrowserItemViewModel SelectedItem
	{
		get
		{
			return _selectedItem;
		}
		set
		{
			// Reassigning the current item or picking the read-only entry changes nothing. The
			// Open call here is the parameterless overload, which only checks the properties panel
			// and does not navigate.
			if (!object.Equals(value, _selectedItem) && !(value is ReadOnlyBrowserItemViewModel))
			{
				_selectedItem = value;
				Browser.Selection.ForceUpdate(_selectedItem);
				RaisePropertyChanged(() => SelectedItem);
				Open();
			}
		}
	}

	public ICommand OpenCommand => new DelegateCommand<BrowserItemViewModel>(Open);

	public ICommand OpenInBackgroundCommand => new DelegateCommand<BrowserItemViewModel>(OpenInBackground);

	public ICommand ReorderCommand => new DelegateCommand(EnableReorder);

	public ICommand EditAccountDetailsCommand => new DelegateCommand<BrowserItemViewModel>(EditAccountDetails);

	/// <summary>
	/// Routes to the StorageQuotaViewModel overload, which shows the quota error before opening the
	/// credential editor for that account.
	/// </summary>
	public ICommand ShowErrorCommand => new DelegateCommand<StorageQuotaViewModel>(EditAccountDetails);

	public List<StorageQuotaViewModel> StorageInfoViewModels
	{
		get
		{
			return _storageInfoViewModels;
		}
		set
		{
			_storageInfoViewModels = value;
		}
	}

	public ITriggerService TriggerService { get; set; }

	public ILicensingService LicensingService { get; set; }

	public ICommand AddNewStorageCommand => new DelegateCommand(AddAccount);

	public CloudBrowserViewModel Browser => _browser;

	public BrowserItemViewModel CurrentlyOpeningAccount
	{
		get
		{
			return _currentlyOpeningAccount;
		}
		set
		{
			if (!object.Equals(value, _currentlyOpeningAccount))
			{
				_currentlyOpeningAccount = value;
				RaisePropertyChanged("CurrentlyOpeningAccount");
			}
		}
	}

	public ICollectionView ContextMenuItems => CollectionViewSource.GetDefaultView(new List<MenuItem>
	{
		MenuItemFactory.Create(Loc.Get("AppTray.Common.ReorderMenuItem"), ReorderCommand, FlatIcon.Get("move_fill_24"))
	});

	/// <summary>
	/// Rebuilt on each read, so the commands carry the SelectedItem current at that moment. The
	/// split view entry appears only while the browser allows split view.
	/// </summary>
	public ICollectionView ItemContextMenu
	{
		get
		{
			List<MenuItem> list = new List<MenuItem>();
			MenuItem menuItem = MenuItemFactory.Create(Loc.Get("Browser.Misc.Common.OpenAccount"));
			menuItem.Items.Add(MenuItemFactory.Create(Loc.Get("AppTray.Common.OpenMenuItem"), OpenCommand, FlatIcon.Get("open_source_fill_24"), SelectedItem));
			menuItem.Items.Add(MenuItemFactory.Create(Loc.Get("AppTray.Common.OpenInNewTabMenuItem"), Browser.OpenInNewTabCommand, FlatIcon.Get("open_in_new_tab_fill_24"), SelectedItem));
			if (Browser.EnableSplitView)
			{
				menuItem.Items.Add(MenuItemFactory.Create(Loc.Get("AppTray.Common.OpenInSplitViewMenuItem"), Browser.ShowInSplitViewCommand, FlatIcon.Get("open_in_split_view_fill_24"), SelectedItem));
			}
			list.Add(menuItem);
			list.Add(MenuItemFactory.Create(Loc.Get("Browser.Misc.Common.EditAccount"), Browser.GetRenameCommand(), FlatIcon.Get("settings_fill_24"), SelectedItem));
			// With no selection the null-conditional yields null, which is not 1000, so Remove is
			// still added. Only an account whose ID is exactly 1000 loses it.
			if (SelectedItem?.Account.ID != 1000)
			{
				list.Add(MenuItemFactory.Create(Loc.Get("Browser.Misc.Common.RemoveAccount"), Browser.GetDeleteCommand(), FlatIcon.Get("delete_fill_24"), SelectedItem));
			}
			AccountBase account = SelectedItem?.Account;
			// A null account fails both type checks, so no credentials entry is added.
			if (account is PasswordAuthAccountBase || account is OAuthAccountBase)
			{
				list.Add(MenuItemFactory.Create(Loc.Get("HelpMenu.Common.ChangeCredentials"), EditAccountDetailsCommand, null, SelectedItem));
			}
			list.Add(MenuItemFactory.Create(Loc.Get("Browser.Misc.Common.Properties"), Browser.ItemProperties.ShowPropertiesCommand));
			return CollectionViewSource.GetDefaultView(list);
		}
	}

	private async void EditAccountDetails(BrowserItemViewModel item)
	{
		try
		{
			AccountBase originalAccount = item.Account;
			// The wizard edits a copy with a fresh random ID, and the context keeps the original
			// beside it.
			AccountBase account = AccountsProvider.Instance.GetCopy(originalAccount.ID);
			account.ID = CommonHelper.RandomInt(500000);
			AuthBasePageViewModel page = null;
			EditAccountWizardContext context = new EditAccountWizardContext(account, originalAccount);
			// SingleOrDefault throws when the account's assembly holds more than one matching page
			// type. That exception lands in the catch below and shows the generic error.
			Type type = account.GetType().Assembly.GetTypes().SingleOrDefault((Type a) => typeof(AuthBasePageViewModel).IsAssignableFrom(a));
			if (type != null)
			{
				page = (AuthBasePageViewModel)Activator.CreateInstance(type, new object[1] { context }).BuildUp();
			}
			// OAuth accounts without their own page fall back to the generic authorize page. Any
			// other account without a page leaves the method without showing anything.
			if (page == null && account is OAuthAccountBase)
			{
				page = (AuthBasePageViewModel)Activator.CreateInstance(typeof(AuthorizeOAuthAccountPageViewModel), new object[1] { context }).BuildUp();
			}
			if (page != null)
			{
				context.WizardDialog = new WizardViewModel(page);
				await base.Dialog.SubDialog.ShowDialog(new WizardDialogViewModel(context));
				// Only the quota view model whose Vm is this item is refreshed. The refresh is
				// started but not awaited.
				StorageInfoViewModels.FirstOrDefault((StorageQuotaViewModel a) => a.Vm == item)?.RefreshQuotaAsync();
			}
		}
		catch (Exception)
		{
			base.Dialog.SubDialog.ShowDialog(DialogsUtil.Error(null, null));
		}
	}

	protected override Task OnLoaded()
	{
		Browser.ItemProperties.IsVisible = false;
		((UIElement)base.Dialog.FileList).Focus();
		return base.OnLoaded();
	}

	protected override Task OnReLoaded()
	{
		((System.Windows.Controls.ListView)base.Dialog.FileList).FocusListView();
		return base.OnReLoaded();
	}

	protected override Task OnClosing(CancelEventArgs cancelEventArgs)
	{
		// Subscriptions are dropped first, then the selection is cleared. Each quota view model is
		// disposed separately so that one failure does not stop the rest.
		TriggerService.UnsubscribeFromAll(this);
		Browser.Selection.Clear();
		foreach (StorageQuotaViewModel storageInfoViewModel in StorageInfoViewModels)
		{
			CommonHelper.IgnoreExceptions(new Action(storageInfoViewModel.Dispose));
		}
		return base.OnClosing(cancelEventArgs);
	}

	private void AddAccount()
	{
		TriggerService.Push(new OpenAddNewStorageDialog());
	}

	/// <summary>
	/// Waits 150 ms after a selection change, then reads SelectedItem again and hides the
	/// properties panel only if it is still null.
	/// </summary>
	private async void Open()
	{
		await Task.Delay(150);
		if (SelectedItem == null)
		{
			Browser.ItemProperties.IsVisible = false;
		}
	}

	private async void Open(BrowserItemViewModel item)
	{
		try
		{
			// When the command passes no item, the current selection is opened.
			BrowserItemViewModel vm = item ?? SelectedItem;
			CurrentlyOpeningAccount = vm;
			await Browser.Navigation.Navigate(vm);
		}
		finally
		{
			// Runs even when navigation throws, so the opening indicator is always cleared.
			CurrentlyOpeningAccount = null;
		}
	}

	private async void EditAccountDetails(StorageQuotaViewModel a)
	{
		await base.Dialog.SubDialog.ShowDialog(DialogsUtil.ErrorV2(a.Error));
		// This runs only after the error dialog has closed, and it hands the quota's browser item
		// to the credential editor.
		EditAccountDetails(a.Vm);
	}

	private async void EnableReorder()
	{
		AccountOrderDialogViewModel value = new AccountOrderDialogViewModel(Browser).BuildUp();
		await base.Dialog.SubDialog.ShowDialog(DialogsUtil.AsTitleDialog(value, true));
	}

	private void OpenInBackground(BrowserItemViewModel item)
	{
		// The placeholder entry has no folder to open, so it is skipped.
		if (!(item is ReadOnlyBrowserItemViewModel))
		{
			TriggerService.Push(new RaiseFolderOpenNotification
			{
				Folder = item.Model,
				OpenInBackground = true,
				Source = this
			});
		}
	}
}
