/*
 * Action handlers for the cloud browser: creating documents, opening an item with an app,
 * renaming, uploading local files or folders, opening a split view, and showing search results.
 * Most handlers show a modal dialog on the sub-dialog overlay, await it, and stop early when its
 * DialogResult is false. New files and uploads target Content.CurrentFolder. The ownerBrowser
 * field holds the secondary browser of the split view between calls. The handlers are async void,
 * so callers cannot await them or catch their exceptions.
 */
using DalmeLio.Apps;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Search;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Dialogs.ViewModels.License;
using DalmeLio.Transfers.Transfers;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;


namespace DalmeLio.ViewModels.Browser
{
    public partial class CloudBrowserViewModel : BrowserViewModel
    {
		private async void CreateDocumentAsync()
		{
			// The folder is read before any dialog is awaited, so the new file goes to the folder
			// that was current when the action started, even if navigation happens while the
			// dialogs are open.
			BrowserItemViewModel item = this.Content.CurrentFolder;
			CreateDocumentDialogViewModel createDialog = new CreateDocumentDialogViewModel();
			await this.Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.AsTitleDialog(createDialog, false), false, null, true, false, default(Thickness));
			if (!createDialog.DialogResult)
			{
				return;
			}
			AppBase app = createDialog.SelectedApp.App;
			// The chosen app gets its root dialog and origin before it reaches the file-name
			// dialog, which creates the file through it.
			app.Dialog = GuiUtils.GetRootDialog(Application.Current);
			app.Origin = this;
			CreateFileDialogViewModel fileDialog = ContainerExtensions.BuildUp<CreateFileDialogViewModel>(new CreateFileDialogViewModel(app, app.DefaultFilename, item, this), false);
			await this.Dialog.SubDialogOverlay.ShowDialog(fileDialog, false, null, true, false, default(Thickness));
			this.FocusV1();
		}

		/// <summary>
		/// Looks up the app for a new file name, asks the user to pick one if none is associated,
		/// checks the licence tier, and then opens the file-creation dialog with the name filled
		/// in.
		/// </summary>
		private async void NavigateToPathAsync(string fileName)
		{
			BrowserItemViewModel item = this.Content.CurrentFolder;
			// A new entry for the current folder's account carries only the name, so the app
			// lookup has nothing else to go on.
			FileEntryBase entry = ApiProvider.GetApi(item.Account).CreateFileEntry();
			entry.Name = fileName;
			AppBase app = AppsManager.Instance.GetAssociatedApp(entry);
			if (app == null)
			{
				OpenWithDialogViewModel openWithDialog = new OpenWithDialogViewModel(entry, default(OpenType), null);
				await this.Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.AsTitleDialog(openWithDialog, false), false, null, true, false, default(Thickness));
				if (!openWithDialog.DialogResult)
				{
					return;
				}
				app = openWithDialog.SelectedApp.App;
			}
			// Both an associated app and one the user picked pass through this tier check; a
			// failing app only shows the not-available dialog.
			if (!this.LicensingService.MeetsTier(app.MinTier))
			{
				this.Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.AsTitleDialog(ContainerExtensions.BuildUp<AppNotAvailableDialogViewModel>(new AppNotAvailableDialogViewModel(app.DisplayName, app.GetImage(), app.MinTier), false), false), false, null, true, false, default(Thickness));
				return;
			}
			app.Dialog = GuiUtils.GetRootDialog(Application.Current);
			app.Origin = this;
			CreateFileDialogViewModel createDialog = ContainerExtensions.BuildUp<CreateFileDialogViewModel>(new CreateFileDialogViewModel(app, fileName, item, this), false);
			await this.Dialog.SubDialogOverlay.ShowDialog(createDialog, false, null, true, false, default(Thickness));
		}

		/// <summary>
		/// Returns early when CanOpenItemAsync reports true. Otherwise it opens the item with its
		/// associated app, or falls back to CreateItemAsync when there is none.
		/// </summary>
		private async void OpenAppAsync(BrowserItemViewModel item)
		{
			if (await this.CanOpenItemAsync(item))
			{
				return;
			}
			// GetAvailableApps runs on the thread pool so the UI stays responsive; an empty list
			// shows an error and nothing opens.
			List<AppBase> apps = await Task.Run<List<AppBase>>(() => this.GetAvailableApps(item));
			if (!apps.Any())
			{
				await this.DialogOverlay.ShowDialog(DialogsUtil.Error(Loc.Get(global::StringTable.Lookup(-1905617246)), global::StringTable.Lookup(-1905617220), global::StringTable.Lookup(-1905617320)), false, null, true, false, default(Thickness));
				return;
			}
			AppBase app = AppsManager.Instance.GetAssociatedApp(item.Model);
			if (app != null)
			{
				this.OpenAppForItem(app, item);
			}
			else
			{
				this.CreateItemAsync(item);
			}
		}

		private async void EditItemAsync(BrowserItemViewModel item)
		{
			// A null argument means act on the current selection.
			if (item == null)
			{
				item = this.Selection.Item;
			}
			RenameItemViewModel renameDialog = ContainerExtensions.BuildUp<RenameItemViewModel>(new RenameItemViewModel(item, this.Content.CurrentFolder, this), false);
			await this.Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(renameDialog, true), false, null, true, false, default(Thickness));
		}

		private async void UploadAsync()
		{
			FileOrFolderAskDialogViewModel dialog = ContainerExtensions.BuildUp<FileOrFolderAskDialogViewModel>(new FileOrFolderAskDialogViewModel(), false);
			await this.Dialog.SubDialogOverlay.ShowDialog(dialog, false, null, true, false, default(Thickness));
			if (!dialog.DialogResult)
			{
				return;
			}
			if (dialog.IsFile)
			{
				// Multiselect lets one upload hold several files; all of them go to the current
				// folder in one StartNew call.
				OpenFileDialog openFileDialog = new OpenFileDialog
				{
					Multiselect = true,
					Title = Loc.Get(global::StringTable.Lookup(-1905616955))
				};
				// ShowDialog returns a nullable bool, and GetValueOrDefault treats null the same
				// as cancel.
				if (!openFileDialog.ShowDialog().GetValueOrDefault())
				{
					return;
				}
				List<FileEntryBase> files = Utils.ConvertItemsFromFilePaths(openFileDialog.FileNames);
				this.TransferService.StartNew(files, this.Content.CurrentFolder.Model, false, this, false, null);
			}
			else
			{
				CommonOpenFileDialog folderDialog = new CommonOpenFileDialog
				{
					IsFolderPicker = true,
					Multiselect = true,
					Title = Loc.Get(global::StringTable.Lookup(-1905616916)),
					InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
				};
				// Anything but Ok counts as cancel and skips the transfer and the refocus.
				if (folderDialog.ShowDialog() != CommonFileDialogResult.Ok)
				{
					return;
				}
				List<FileEntryBase> folders = Utils.ConvertItemsFromFilePaths(folderDialog.FileNames);
				this.TransferService.StartNew(folders, this.Content.CurrentFolder.Model, false, this, false, null);
			}
			this.FocusV1();
		}

		/// <summary>
		/// Replaces any open secondary browser with a new one rooted at the item. It then sizes the
		/// two columns equally and hosts the new browser in a static overlay.
		/// </summary>
		private async void ShowSplitViewAsync(BrowserItemViewModel item)
		{
			try
			{
				// Errors while closing the old browser are swallowed, so a new split view still
				// opens.
				if (this.ownerBrowser != null)
				{
					await this.ownerBrowser.CloseDialog(true);
					this.Dialog.SplitViewContainer.Children.Clear();
				}
			}
			catch (Exception)
			{
			}
			// EnableSplitView is false on the secondary browser, so it cannot open a split view of
			// its own; its close command is this browser's toggle.
			this.ownerBrowser = ContainerExtensions.BuildUp<CloudBrowserViewModel>(new CloudBrowserViewModel(item, null)
			{
				EnableSplitView = false,
				IsSplitViewSecondaryBrowser = true,
				CloseSecondaryBrowserCommand = this.ToggleSplitViewCommand,
				SplitViewMainBrowser = this
			}, false);
			this.Dialog.SecondaryBrowserColumn.Width = new GridLength(1d, GridUnitType.Star);
			this.Dialog.PrimaryBrowserColumn.Width = new GridLength(1d, GridUnitType.Star);
			this.Dialog.SplitViewSplitter.Width = 12d;
			this.Dialog.SecondaryBrowserColumn.MinWidth = 400d;
			this.Dialog.SplitViewContainer.MinWidth = 400d;
			// Builds below 22000 (before Windows 11) give the splitter column a fixed 12-pixel
			// width.
			if (Environment.OSVersion.Version.Build < 22000)
			{
				this.Dialog.SplitViewColumn.Width = new GridLength(12d);
			}
			SubDialogOverlay overlay = new SubDialogOverlay
			{
				IsAnimationEnabled = false
			};
			overlay.ShowStaticDialog(this.ownerBrowser, true, null);
			this.Dialog.SplitViewContainer.Children.Add(overlay);
			this.IsSplitViewActive = true;
		}

		private bool ValidateName(string arg)
		{
			// The result depends only on whether the current folder accepts uploads.
			return this.CanUploadToCurrentFolder();
		}

		private void ShowSearchResults(SearchCriteria searchCriteria, List<BrowserItemViewModel> results)
		{
			// The results are wrapped in a folder-like view model so they can be navigated to like
			// a folder, with NavigationType.Search.
			SearchResultsFolderViewModel item = ContainerExtensions.BuildUp<SearchResultsFolderViewModel>(new SearchResultsFolderViewModel(this, searchCriteria, results), false);
			this.Navigation.Navigate(item, NavigationType.Search);
		}

		private bool ContainsItem(BrowserItemViewModel item)
		{
			// Checks only the items listed in the current content.
			return base.Content.Items.Contains(item);
		}
	}
}
