/*
 * Backs a dashboard dialog that lists the browser's storage items, with actions to open them, edit
 * account details, reorder accounts and report quota errors. Selection and navigation go through
 * the shared CloudBrowserViewModel, and other parts of the app are reached by pushing
 * notifications through TriggerService. Account editing runs a wizard on a copy of the account,
 * then refreshes the matching StorageQuotaViewModel. ReorderStoragesDialogViewModel writes each
 * account's list position back as its OrderIndex. Closing the dashboard unsubscribes from
 * triggers, clears the selection and disposes every quota view model.
 */
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.ViewModels.Wizards;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;
using DalmeLio.Models;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.ViewModels.Browser;
using DalmeLio.ViewModels.Browser.Misc;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Views;

namespace DalmeLio.ViewModels.Dashboard
{
	internal sealed class DashboardViewModel : DialogViewModel<DashboardView>
	{
		private BrowserItemViewModel _selectedItem;
		private ITriggerService _triggerService;
		private ILicensingService _licensingService;
		private List<StorageQuotaViewModel> _storageInfoViewModels = new List<StorageQuotaViewModel>();

		private readonly HomeFolderItemViewModel _folderItemViewModel;
		private readonly CloudBrowserViewModel _cloudBrowserViewModel;


		public DashboardViewModel(HomeFolderItemViewModel folderItemViewModel, CloudBrowserViewModel cloudBrowserViewModel)
		{
			_folderItemViewModel = folderItemViewModel;
			_cloudBrowserViewModel = cloudBrowserViewModel;

			LeakTracker.Track(this);
		}

		/// <summary>
		/// A new CompositeCollection is built on each read: the browser's content items followed by
		/// one ReadOnlyBrowserItemViewModel entry. SelectedItem and the open commands ignore that
		/// entry.
		/// </summary>
		public CompositeCollection Items => new CompositeCollection()
{
	new CollectionContainer() { Collection = Browser.Content.Items },
	new ReadOnlyBrowserItemViewModel()
};

		public BrowserItemViewModel SelectedItem
		{
			get => _selectedItem;
			// Selecting the same item again, or the read-only entry, is a no-op. Otherwise the
			// browser selection is forced to the new item before the change is raised, and Animate
			// runs.
			set
			{
				if (Equals(value, _selectedItem) || value is ReadOnlyBrowserItemViewModel)
					return;

				_selectedItem = value;
				Browser.Selection.ForceUpdate(_selectedItem);

				RaisePropertyChanged(() => SelectedItem);

				Animate();
			}
		}

		/// <summary>
		/// Each read of these command properties creates a new DelegateCommand.
		/// </summary>
		public ICommand OpenCommand => new DelegateCommand<BrowserItemViewModel>(Animate);
		/// <summary>
		/// Pushes a folder-open notification with OpenInBackground set, through ReorderStorages.
		/// </summary>
		public ICommand OpenInBackgroundCommand => new DelegateCommand<BrowserItemViewModel>(ReorderStorages);

		public ICommand ReorderCommand
		{
			get { return new DelegateCommand(OpenReorderStoragesDialog); }
		}

		public ICommand EditAccountDetailsCommand { get { return new DelegateCommand<BrowserItemViewModel>(OpenAddNewStorageDialog); } }
		public ICommand ShowErrorCommand { get { return new DelegateCommand<StorageQuotaViewModel>(On); } }
		public List<StorageQuotaViewModel> StorageInfoViewModels { get => _storageInfoViewModels; set => _storageInfoViewModels = value; }
		public ITriggerService TriggerService { get => _triggerService; set => _triggerService = value; }
		public ILicensingService LicensingService { get => _licensingService; set => _licensingService = value; }
		public ICommand AddNewStorageCommand { get { return new DelegateCommand(OpenAddNewStorageDialog); } }
		public CloudBrowserViewModel Browser { get { return _cloudBrowserViewModel; } }

		public ICollectionView ContextMenuItems => CollectionViewSource.GetDefaultView(new List<MenuItem>
 {
  MenuItemFactory.Create(Loc.Get("_ChangeAccountOrder_"), ReorderCommand, FlatIcon.Get(FlatIconResource.FolderOutline))
 });

		/// <summary>
		/// Rebuilt from SelectedItem on each read. The split-view entry appears only when the
		/// browser enables split view. The edit entry appears only for password or OAuth accounts.
		/// Refresh is left out for account ID 1000; with no selection, the null-conditional gives
		/// null, which is not 1000, so Refresh is still added.
		/// </summary>
		public ICollectionView ItemContextMenu
		{
			get
			{
				var menu = new List<MenuItem>();

				var openMenu = MenuItemFactory.Create(Loc.Get("Open"));
				openMenu.Items.Add(MenuItemFactory.Create(Loc.Get("_OpenInCurrentTab_"), OpenCommand, FlatIcon.Get(FlatIconResource.OpenInCurrentTab), SelectedItem));
				openMenu.Items.Add(MenuItemFactory.Create(Loc.Get("_OpenInNewTab_"), Browser.OpenInNewTabCommand, FlatIcon.Get(FlatIconResource.OpenInNewTab), SelectedItem));
				if (Browser.EnableSplitView)
					openMenu.Items.Add(MenuItemFactory.Create(Loc.Get("_OpenInSplitView_"), Browser.ShowInSplitViewCommand, FlatIcon.Get(FlatIconResource.Panorama), SelectedItem));
				menu.Add(openMenu);

				menu.Add(MenuItemFactory.Create(Loc.Get("HomeFolderPopupMenuItem_Copy"), Browser.GetPropertiesCommand(), FlatIcon.Get(FlatIconResource.NoteMultipleOutline), SelectedItem));
				if (SelectedItem?.Account.ID != 1000)
					menu.Add(MenuItemFactory.Create(Loc.Get("Navigation_Refresh_"), Browser.GetOpenCommand(), FlatIcon.Get(FlatIconResource.ReloadAlert), SelectedItem));
				if (SelectedItem?.Account is PasswordAuthAccountBase || SelectedItem?.Account is OAuthAccountBase)
					menu.Add(MenuItemFactory.Create(Loc.Get("_EditAccount_"), EditAccountDetailsCommand, null, SelectedItem));

				menu.Add(MenuItemFactory.Create(Loc.Get("_Properties_"), Browser.ItemProperties.ShowPropertiesCommand));

				return CollectionViewSource.GetDefaultView(menu);
			}
		}

		/// <summary>
		/// Edits an account through a wizard that works on a copy; the original is passed to the
		/// context next to it. Any exception shows a refresh-failed error dialog, and that dialog
		/// is not awaited.
		/// </summary>
		private async void OpenAddNewStorageDialog(BrowserItemViewModel initialItem)
		{
			try
			{
				var accountCopy = AccountsProvider.Instance.GetCopy(initialItem.Account.ID);
				// The copy gets a new ID from CommonHelper.RandomInt(500000).
				accountCopy.ID = CommonHelper.RandomInt(500000);
				AuthBasePageViewModel vm = null;
				var context = new EditAccountWizardContext(accountCopy, initialItem.Account);
				// Only types in the copy's own assembly are searched. SingleOrDefault returns null
				// when ChildPageVmType is not among them.
				var pageVmType = accountCopy.GetType()
					.Assembly.GetTypes()
					.SingleOrDefault(a => a == accountCopy.AccountType.ChildPageVmType);
				if (pageVmType != null)
					vm = (AuthBasePageViewModel)Activator.CreateInstance(pageVmType, context).BuildUp(false);
				// OAuth accounts with no matching page type fall back to the generic OAuth
				// authorize page. Any other account with no page type returns without showing
				// anything.
				if (vm == null && accountCopy is OAuthAccountBase) vm = (AuthBasePageViewModel)Activator.CreateInstance(typeof(AuthorizeOAuthAccountPageViewModel), context).BuildUp(false);
				if (vm == null) return;

				context.WizardDialog = new WizardViewModel(vm);
				var dialog = new WizardDialogViewModel(context);
				await Dialog.Overlay.ShowDialog(dialog);
				// Runs after the wizard closes, whatever its result. Only the quota view model
				// whose Vm is the edited item is refreshed, and that refresh is not awaited.
				StorageInfoViewModels.FirstOrDefault(a => a.Vm == initialItem)?.RefreshQuotaAsync();
			}
			catch (Exception)
			{
				Dialog.Overlay.ShowDialog(DialogsUtil.Error(null, "_RefreshFailed_", "_FailedToUpdateStorageInfo_"));
			}
		}

		protected override Task OnLoaded()
		{
			Browser.ItemProperties.IsVisible = false;
			Dialog.ItemList.Focus();
			return base.OnLoaded();
		}

		protected override Task OnReLoaded()
		{
			Dialog.ItemList.FocusListView();
			return base.OnReLoaded();
		}

		/// <summary>
		/// Each quota view model is disposed with exceptions ignored, so one failing Dispose does
		/// not stop the rest or the base closing.
		/// </summary>
		protected override Task OnClosing(CancelEventArgs e)
		{
			TriggerService.UnsubscribeFromAll(this);
			Browser.Selection.Clear();
			foreach (var viewModel in StorageInfoViewModels)
			{
				CommonHelper.IgnoreExceptions(viewModel.Dispose);
			}
			return base.OnClosing(e);
		}

		/// <summary>
		/// This overload opens nothing itself; it pushes an OpenAddNewStorageDialog notification
		/// for whatever listens on TriggerService.
		/// </summary>
		private void OpenAddNewStorageDialog() => TriggerService.Push(new OpenAddNewStorageDialog());

		/// <summary>
		/// After a 150 ms delay the properties panel is hidden, but only if the selection is still
		/// empty then.
		/// </summary>
		private async void Animate()
		{
			await Task.Delay(150);

			if (SelectedItem == null)
				Browser.ItemProperties.IsVisible = false;
		}

		/// <summary>
		/// Uses the command parameter, or the current selection when the parameter is null. The
		/// read-only entry and a missing item are ignored.
		/// </summary>
		private async void Animate(BrowserItemViewModel s)
		{
			var item = s ?? SelectedItem;
			if (item == null || item is ReadOnlyBrowserItemViewModel)
				return;
			await Browser.Navigation.Navigate(item);
		}

		private void ReorderStorages(BrowserItemViewModel item)
		{
			if (item is ReadOnlyBrowserItemViewModel) return;
			TriggerService.Push(new RaiseFolderOpenNotification()
			{
				Folder = item.Model,
				OpenInBackground = true,
				Source = this
			});
		}

		private async void OpenReorderStoragesDialog()
		{
			var vm = new ReorderStoragesDialogViewModel(Browser).BuildUp(false);
			await Dialog.Overlay.ShowDialog(vm.AsTitleDialog(true));
		}

		/// <summary>
		/// Shows a classified failure message, falling back to the raw error text when the
		/// classifier gives none. For password or OAuth accounts it adds a removal question;
		/// answering Yes opens the account edit wizard for that item.
		/// </summary>
		private async void On(StorageQuotaViewModel obj)
		{
			var messageText = ConnectionFailureClassifier.Classify(obj.Error).Message
							  ?? obj.Error?.Message;

			if (obj.Vm.Account is PasswordAuthAccountBase || obj.Vm.Account is OAuthAccountBase)
			{
				var message = Loc.Get("_RemoveAccountQuestion_", obj.Vm.Name);
				var dialog = new TextMessageDialogViewModel(messageText + Environment.NewLine + Environment.NewLine + message, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
				await Dialog.Overlay.ShowDialog(dialog);
				if (dialog.Result == MessageBoxResult.Yes)
					OpenAddNewStorageDialog(obj.Vm);
			}
			else
			{
				await Dialog.Overlay.ShowDialog(DialogsUtil.Warning(messageText, "_RefreshFailed_"));
			}
		}
	}

	/// <summary>
	/// Dialog that lists all accounts so the user can reorder them; saving stores each account's
	/// position in the list as its order.
	/// </summary>
	public sealed class ReorderStoragesDialogViewModel : DialogViewModel<ReorderStoragesDialogView>
	{
		private readonly CloudBrowserViewModel _cloudBrowserViewModel;
		private ISettingsService _settingsService;

		public ReorderStoragesDialogViewModel(CloudBrowserViewModel cloudBrowserViewModel)
		{
			_cloudBrowserViewModel = cloudBrowserViewModel;
		}

		public override string Title => Loc.Get("_ReOrderStorages_");
		public override object Icon => FlatIcon.Get(FlatIconResource.FolderOutline);

		public ICommand CancelCommand
		{
			get
			{
				return new DelegateCommand(OnCancel);
			}
		}

		public ICommand SaveCommand
		{
			get
			{
				return new DelegateCommand(OnSave);
			}
		}

		public ISettingsService SettingsService { get => _settingsService; set => _settingsService = value; }

		protected override Task OnLoaded()
		{
			// Accounts are listed in ascending OrderIndex, so the list opens in the current saved
			// order.
			foreach (var item in AccountsProvider.Instance.Accounts.OrderBy(a => a.OrderIndex))
				Dialog.StorageList.Items.Add(item);

			return base.OnLoaded();
		}

		/// <summary>
		/// The list position becomes OrderIndex; for example, the third item gets 2. For account ID
		/// 1000, the same index is also written to the settings' LocalAccountOrder. Every account
		/// is updated, then navigation and the current folder's subfolders are refreshed before the
		/// dialog closes with true.
		/// </summary>
		private async Task ReorderAccounts()
		{
			var settings = SettingsService.GetSettings<SettingsCommon>();

			for (int i = 0; i < Dialog.StorageList.Items.Count; i++)
			{
				var vm = (AccountBase)Dialog.StorageList.Items[i];
				vm.OrderIndex = i;

				if (vm.ID == 1000)
					settings.LocalAccountOrder = i;

				AccountsProvider.Instance.Update(vm);
			}

			_cloudBrowserViewModel.Navigation.Refresh();
			_cloudBrowserViewModel.Content.CurrentFolder.RefreshSubFolders();

			await CloseDialog(true);
		}

		private void OnCancel()
		{
			// Closes with false and leaves account order unchanged; the close task is not awaited.
			CloseDialog(false);
		}

		/// <summary>
		/// The task from ReorderAccounts is discarded, so exceptions from it are not observed here.
		/// </summary>
		private void OnSave() => ReorderAccounts();
	}
}
