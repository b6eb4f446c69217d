/*
 * Handles the download command-line verb. The target folder is first offered to an already running
 * instance. Only if that fails does this process start up, show an item-selection dialog and queue
 * a transfer of the chosen items into that folder. The dialog's view model is built lazily inside
 * the initialization dialog and captured in a local, so the selection can still be read after the
 * dialog closes.
 */
using System;
using System.Linq;
using Autofac;
using DalmeLio.Core.Models;

public sealed class DownloadLaunchHandler : LaunchHandler
{
	public override void Execute(DalmeLio.Core.Models.LaunchVerb commandLineOption)
	{
		var downloadVerb = (DalmeLio.Models.CommandLineVerbs.DownloadVerb)commandLineOption;

		// A true result means a running instance took the request, so this process skips its own
		// startup.
		if (LaunchHandler.SendFileToRunningInstance("", System.IO.Path.GetFullPath(downloadVerb.TargetPath)))
		{
			return;
		}

		DalmeLio.Core.Base.Global.IsTestMode = downloadVerb.TestMode;
		// Must run before the dialog, because its init callback marshals onto the UI thread
		// through this helper.
		GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
		LaunchHandler.InitializeServices();

		CreateDownloadedFilesForSingleItem(downloadVerb);
	}

	private void CreateDownloadedFilesForSingleItem(DalmeLio.Models.CommandLineVerbs.DownloadVerb cmdlineVerb)
	{
		var choosenState = DalmeLio.Browser.Browser.ItemSelectionMode.Default;
		DalmeLio.Dialogs.ViewModels.SelectItemDialogViewModel dialogModel = null;
		var dialog = new NeatView.Views.Dialog(new DalmeLio.ViewModels.InitializationDialogViewModel(() =>
		{
			var model = new DalmeLio.Dialogs.ViewModels.SelectItemDialogViewModel(choosenState);
			dialogModel = model;
			return model;
		})
		{
			InitDialogCallback = p => GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => p?.DalmeLioThreadRelatedAction()),
			EnsureAnyDownloadAccountExist = true
		});
		dialog.ShowDialog();

		// Closing the dialog without choosing anything, or before the model was created, ends the
		// launch with a cancellation.
		if (dialogModel?.SelectedItems is null || !dialogModel.SelectedItems.Any())
		{
			throw new OperationCanceledException();
		}

		var entryList = dialogModel.SelectedItems.Select(p => p.UnderlyingFile).ToList();
		// Trailing backslashes are stripped before the lookup, so "C:\Downloads\" resolves as
		// "C:\Downloads".
		FileEntryBase fileEntryBase = DalmeLio.Core.Base.ConnectionManagerProvider.GetConnectionManager(DalmeLio.Core.Base.AccountsProvider.Instance.LocalAccount).GetItemByPath(cmdlineVerb.TargetPath.TrimEnd('\\'), true);
		DalmeLio.Core.Base.ContainerService.GetContainer().Resolve<DalmeLio.Transfers.Services.ITransferService>().StartNew(entryList, fileEntryBase, AskForStart: false, swapCredential: null, startNow: false, unpauseImpl: null).ContinueWith(p => { });
	}
}
