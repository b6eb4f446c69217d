/*
 * Prepares one or more selected files for opening in an app and then opens them. OnOpen drives the
 * whole flow: it initialises the app for the source folder and decides whether the files must
 * first be downloaded into the app's work folder. If so, it downloads them through a Transfer,
 * shows progress in Status and replaces _files with the downloaded copies. The recent-files event
 * gets the pre-download list kept in App.OriginalFiles, and OnClosing stops any running transfer
 * through the shared _transfer field.
 */
using System.ComponentModel;
using System.Linq;
using DalmeLio.Browser;
using DalmeLio.Browser.Controls;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.EventArgs;
using DalmeLio.Transfers.GUI;
using DalmeLio.Transfers.Transfers;
using NeatView.Misc;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalmeLio.Apps.ViewModels
{
	public class OpenFileDialogViewModel : AppDialogViewModel
	{
		/// <summary>
		/// Starts as the selected files and is replaced by the downloaded copies after a transfer.
		/// Icon and Title read its first element, so it must not be empty.
		/// </summary>
		private List<FileEntryBase> _files;
		/// <summary>
		/// Null until Transfer runs, so OnClosing has to allow for no transfer having started.
		/// </summary>
		private Transfer _transfer;
		private readonly FileEntryBase _sourceFolder;
		private bool _preventAddingToRecentFiles;

		public OpenFileDialogViewModel(AppBase app, List<BrowserItemViewModel> files, FileEntryBase sourceFolder)
			: base(app)
		{
			_files = files.Select(f => f.File).ToList();
			_sourceFolder = sourceFolder;
		}

		public OpenFileDialogViewModel(AppBase app, FileEntryBase file, FileEntryBase sourceFolder)
			: base(app)
		{
			_files = new List<FileEntryBase>(1) { file };
			_sourceFolder = sourceFolder;
		}

		public override object Icon =>
			new ItemIcon
			{
				File = _files.First(),
				ShowDefaultFileIcon = true
			};

		public override string Title
		{
			get
			{
				string fileName = _files.First().Name;
				// Names of 40 characters or fewer are returned as they are. A 50-character name
				// keeps its first 40 characters, then the separator and the extension, so the
				// extension stays visible.
				if (fileName.Length > 40)
				{
					fileName = fileName.Substring(0, 40) + ProgressTitleSeparator + CommonHelper.GetExtension(fileName);
				}
				return fileName;
			}
		}

		protected override async Task OnOpen()
		{
			Status = Loc.Get(Strings.PreparingDownloadsStatus);
			await App.Init(SourceFolder);

			Status = Loc.Get(Strings.VerifyingSelectedFilesStatus);
			// The user may close the dialog while App.Init is awaited. Throwing
			// OperationCanceledException here stops the remaining steps.
			if (!IsDialogOpen)
			{
				throw new System.OperationCanceledException();
			}

			// A copy is taken before _files can be replaced by downloaded copies, so the original
			// entries remain available to RaiseFileOpened.
			App.OriginalFiles = _files.ToList();

			// Only the first file's AccountId is compared with the host storage. A transfer is
			// then still subject to the app's own check.
			bool shouldTransferFiles = App.HostStorage.ID != _files.First().AccountId;
			if (shouldTransferFiles)
			{
				shouldTransferFiles = await App.ShouldTransferFilesToWorkFolder(_files);
			}

			if (shouldTransferFiles)
			{
				// Task.Run starts the async download off the calling thread, and the transfer
				// results become the files to open.
				IEnumerable<FileEntryBase> downloadedFiles = await Task.Run(Transfer);
				_files = downloadedFiles.ToList();
				// If nothing was downloaded, an error is shown inside this dialog and opening is
				// cancelled.
				if (_files.Count == 0)
				{
					await Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.Error(Strings.DownloadErrorTitle, Strings.SelectedFilesNotDownloaded, Strings.DownloadRejectedText0), true);
					throw new System.OperationCanceledException();
				}
			}

			Status = Strings.OpeningFileStatus;
			if (!IsDialogOpen)
			{
				throw new System.OperationCanceledException();
			}

			if (!PreventAddingToRecentFiles)
			{
				RaiseFileOpened(App.OriginalFiles, SourceFolder);
			}
			await App.Open(_files);
		}

		protected override Task OnClosing(System.ComponentModel.CancelEventArgs args)
		{
			_transfer?.Stop();
			return Task.CompletedTask;
		}

		public bool PreventAddingToRecentFiles
		{
			get { return _preventAddingToRecentFiles; }
			set { _preventAddingToRecentFiles = value; }
		}

		public FileEntryBase SourceFolder => _sourceFolder;

		private async Task<IEnumerable<FileEntryBase>> Transfer()
		{
			// download the files
			_transfer = new Transfer(_files, App.WorkFolder, TransferType.Download);
			_transfer.Resolver = new DialogResolver(SubDialogOverlay, _transfer);
			_transfer.ProgressUpdated += OnTransferProgressUpdated;
			await _transfer.Start();

			return _transfer.GetResults();
		}

		/// <summary>
		/// Progress events only rewrite Status, formatting the transfer's current progress into the
		/// downloaded text.
		/// </summary>
		private void OnTransferProgressUpdated(object sender, TransferProgressUpdatedEventArgs e)
		{
			Status = string.Format(Strings.Downloaded, e.Transfer.CurrentProgress);
		}
	}
}
