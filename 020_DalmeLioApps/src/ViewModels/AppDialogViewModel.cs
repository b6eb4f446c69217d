/*
 * Base view model for a dialog that runs one app. When the view loads, it hides the title bar for
 * apps that do not need the full dialog and gives the app the sub-dialog overlay. It then starts
 * the derived class's OnOpen without awaiting it, and the outcome of that work picks the dialog
 * result. Helpers let derived classes push file-opened and file-updated notifications through
 * TriggerService, which must be assigned before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using DalmeLio.Apps.Views;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Requests.Notifications.Files;
using GalaSoft.MvvmLight;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;

namespace DalmeLio.Apps.ViewModels;

public abstract partial class AppDialogViewModel : DialogViewModel<AppDialog>
{
	private string _status;
	private ITriggerService _triggerService;

	private readonly AppBase _app;

	protected AppDialogViewModel(AppBase app)
	{
		_app = app;
	}

	public ITriggerService TriggerService
	{
		get => _triggerService;
		set => _triggerService = value;
	}

	public ImageSource AppImage => App.GetImage();
	public string AppName => App.DisplayName;

	public string Status
	{
		get => _status;
		protected set
		{
			_status = value;
			RaisePropertyChanged(() => Status);
		}
	}
	
	protected AppBase App => _app;

	protected override Task OnLoaded()
	{
		if (!App.RequireFullDialog)
		{
			Dialog.TitleBarPanel.Visibility = System.Windows.Visibility.Collapsed;
			Dialog.ContentPanel.Visibility = System.Windows.Visibility.Visible;
		}
		
		// Set before DoOpen starts so the app can show its own sub-dialogs over this dialog while
		// it opens.
		App.ParentDialog = SubDialogOverlay;

		// Not awaited, so OnLoaded returns at once; DoOpen catches its own exceptions.
		_ = DoOpen();
		
		return Task.CompletedTask;
	}

	/// <summary>
	/// A normal finish closes with true. OperationCanceledException closes with false and shows no
	/// message. Any other exception is logged and shown in an error sub-dialog, which is awaited
	/// before the dialog closes with false.
	/// </summary>
	private async Task DoOpen()
	{
		try
		{
			await OnOpen();
			await CloseDialog(true);
		}
		catch (OperationCanceledException)
		{
			await CloseDialog(false);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Error opening app '{app}'", AppName);
			await Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.ErrorV2(ex, "I18N_ERROR", "I18N_APP_ERROR"), false, null, true, false, default(System.Windows.Thickness));
			await CloseDialog(false);
		}
	}

	protected SubDialogOverlay SubDialogOverlay => Dialog.SubDialogOverlay;

	protected abstract Task OnOpen();

	protected async Task RaiseFileOpened(List<FileEntryBase> files, FileEntryBase sourceFolder)
	{
		// Returns without notifying when the list is null or does not hold exactly one file.
		if (files is not { Count: 1 })
			return;
		
		await TriggerService.Push(new FileOpenedNotification
		{
			File = files.Single(),
			SourceFolder = sourceFolder,
			AppInfo = App.GetAppInfo()
		});
	}
	
	protected async Task RaiseFileUpdated(List<FileEntryBase> oldFiles, List<FileEntryBase> newFiles, FileEntryBase sourceFolder)
	{
		// Both lists must hold exactly one file; a null list or a batch on either side sends
		// nothing, and unlike the opened notification no app info is attached.
		if (oldFiles is not { Count: 1 })
			return;
		
		if (newFiles is not { Count: 1 })
			return;
		
		await TriggerService.Push(new FileUpdatedNotification
		{
			OldFile = oldFiles.Single(),
			NewFile = newFiles.Single(),
			SourceFolder = sourceFolder
		});
	}
}
