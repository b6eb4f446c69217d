/*
 * A share-by-email dialog: the user picks recipients and a message for a set of browser files.
 * When sending, any file that lacks a share link is uploaded first to a storage account's temp
 * folder, and a link is then fetched for each file. After that the notification service sends the
 * email and the recipients are stored as recent contacts. OnSend drives the sequence: it checks
 * the email configuration, then runs EnsureShareLinks and UploadFiles, then sends. IsBusy and
 * command requery are kept in step throughout, so the Send button stays disabled while work runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Views;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Requests.Services;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.GUI.ViewModels;
using DalmeLio.Transfers.Transfers;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;

namespace DalmeLio.Dialogs.ViewModels {
	public class ShareViaEmailDialogViewModel : DialogViewModel<ShareViaEmailDialog> {
		private static readonly char[] Separators = {';', ',', ' ', '\t', '\r', '\n' };

		private string recipients;
		private string message;
		private DelegateCommand<SharedEmailFileItem> removeFileCommand;
		private ISettingsService settingsService;
		private INotificationRequestService notificationService;
		private ITriggerService triggerService;
		private readonly ObservableCollection<SharedEmailFileItem> files;
		private string totalSizeText;

		/// <summary>
		/// Each browser item is wrapped for display, and the size total is computed at once so the
		/// footer is filled before first render.
		/// </summary>
		public ShareViaEmailDialogViewModel(List<BrowserItemViewModel> files) {
			this.files = new ObservableCollection<SharedEmailFileItem>(
				files.Select(x => new SharedEmailFileItem(x)));
			UpdateTotalSize();
		}

		/// <summary>
		/// The services are assigned through properties after construction and must be set before
		/// IsEmailConfigured, KnownContacts or sending is used, since those dereference them
		/// without checks.
		/// </summary>
		public ISettingsService SettingsService {
			get { return settingsService; }
			set { settingsService = value; }
		}

		public INotificationRequestService NotificationService {
			get { return notificationService; }
			set { notificationService = value; }
		}

		public ITriggerService TriggerService {
			get { return triggerService; }
			set { triggerService = value; }
		}

		public override string Title => Loc.Get("ShareViaEmailWindow.Title");
		public override object Icon => FlatIcon.Get("Share");
		/// <summary>
		/// Escape behaves like Cancel and closes the dialog with a false result.
		/// </summary>
		protected override ICommand EscCommand => CancelCommand;

		public ObservableCollection<SharedEmailFileItem> Files => files;

		public string TotalSizeText {
			get { return totalSizeText; }
			private set { totalSizeText = value; }
		}

		/// <summary>
		/// Created lazily once. It can only execute while more than one file remains, so the list
		/// can never be emptied.
		/// </summary>
		public ICommand RemoveFileCommand => removeFileCommand
			?? (removeFileCommand = new DelegateCommand<SharedEmailFileItem>(RemoveFile, x => Files.Count > 1));

		public string Recipients {
			get { return recipients; }
			set {
				recipients = value;
				RaisePropertyChanged(() => Recipients);
				// Forces WPF to re-evaluate SendCommand's can-execute, which depends on the
				// recipient text.
				GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested);
			}
		}

		public string Message {
			get { return message; }
			set {
				message = value;
				RaisePropertyChanged(() => Message);
			}
		}

		public List<string> KnownContacts => SettingsService.GetSettings<SettingsShare>().RecentRecipients;
		/// <summary>
		/// Enabled only when not busy and the recipient text is not blank.
		/// </summary>
		public ICommand SendCommand => new DelegateCommand(OnSend, () => !IsBusy && !string.IsNullOrWhiteSpace(Recipients));

		public ICommand CancelCommand => new DelegateCommand(OnCancel);

		public ICommand ConfigureEmailCommand => new DelegateCommand(GoToEmailSettings);

		/// <summary>
		/// Counts as configured when host and username are both non-blank; no other mail setting is
		/// checked.
		/// </summary>
		public bool IsEmailConfigured {
			get {
				var settingsMail = SettingsService.GetSettings<SettingsEmail>();
				return !string.IsNullOrWhiteSpace(settingsMail.Host) && !string.IsNullOrWhiteSpace(settingsMail.Username);
			}
		}

		public bool ShowConfigureEmail => !IsEmailConfigured;

		/// <summary>
		/// Opens the email settings page and closes this dialog, so the user restarts the share
		/// afterwards.
		/// </summary>
		private void GoToEmailSettings() {
			TriggerService.Push(new ShowSettingsPageNotification {
				PageKey = "EmailSettings"
			});
			CloseDialog(false);
		}

		/// <summary>
		/// Repeats the can-execute guard because the method can also be reached without the command
		/// check.
		/// </summary>
		private void RemoveFile(SharedEmailFileItem item) {
			if (item == null || Files.Count <= 1) {
				return;
			}

			Files.Remove(item);
			UpdateTotalSize();
			GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested);
		}

		private void UpdateTotalSize() {
			// Non-positive sizes (for example, unknown ones) are skipped: sizes 1000, -1 and 0 sum
			// to 1000. A zero total leaves the text empty.
			var totalSize = Files.Where(x => x.Size > 0).Sum(x => x.Size);
			TotalSizeText = totalSize > 0 ? CommonHelper.FormatSize(totalSize) : string.Empty;
			RaisePropertyChanged(() => TotalSizeText);
		}

		/// <summary>
		/// Runs as async void, so everything after link preparation sits inside try/catch to keep
		/// exceptions off the dispatcher. Recipients are saved only when the send succeeds.
		/// </summary>
		private async void OnSend() {
			if (!IsEmailConfigured) {
				await Dialog.subDialogOverlay.ShowDialog(DialogsUtil.Error(Loc.Get("ShareViaEmailWindow.Error.EmailNotConfigured"), "Missing Information", "Share via Email"));
				return;
			}

			if (!await EnsureShareLinks()) {
				return;
			}

			var isBusyWindow = new BusyDialogViewModel(Loc.Get("ShareViaEmailWindow.Status.Preparing"));
			try {
				IsBusy = true;
				GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested);
				// The busy overlay is shown without awaiting so the send runs while it is
				// displayed; both outcome paths close it explicitly.
				Dialog.subDialogOverlay.ShowDialog(isBusyWindow);

				var sharedFiles = Files.Select(x => new SharedFileInfo {
					Name = x.Name,
					Size = x.SizeText,
					Url = x.Link
				}).ToList();
				await NotificationService.SendShareEmail(sharedFiles, Message, GetRecipients());
				await isBusyWindow.Close(true);

				SaveRecentRecipients();
				CloseDialog(true);
			} catch (Exception ex) {
				Log.Error(ex, "ShareViaEmailDialog.OnSend: error while sending email");
				await isBusyWindow.Close(true);
				await Dialog.subDialogOverlay.ShowDialog(DialogsUtil.ErrorV2(ex, "ShareViaEmailWindow.Error.SendFailed", "Share via Email"));
			} finally {
				IsBusy = false;
				GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested);
			}
		}

		private List<string> GetRecipients() {
			return (Recipients ?? string.Empty)
				.Split(Separators, StringSplitOptions.RemoveEmptyEntries)
				.Select(x => x.Trim())
				.Where(x => !string.IsNullOrEmpty(x))
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.ToList();
		}

		/// <summary>
		/// Uploads every file without a link, then fetches a link from the source account for any
		/// file still lacking one. It returns false if the upload fails or anything throws, and the
		/// error is shown here.
		/// </summary>
		private async System.Threading.Tasks.Task<bool> EnsureShareLinks() {
			try {
				IsBusy = true;
				var pendingFiles = Files.Where(x => string.IsNullOrEmpty(x.Link)).ToList();
				if (pendingFiles.Count > 0 && !await UploadFiles(pendingFiles)) {
					return false;
				}

				foreach (var item in Files) {
					if (string.IsNullOrEmpty(item.Link)) {
						var connectionManager = ConnectionManagerProvider.GetConnectionManager(item.Source.Account);
						item.Link = await connectionManager.GetShareLink(item.Source.Model);
					}
				}
				return true;
			} catch (Exception ex) {
				Log.Error(ex, "ShareViaEmailDialog.PrepareShareLinks: error while preparing share links");
				await Dialog.subDialogOverlay.ShowDialog(DialogsUtil.ErrorV2(ex, "ShareViaEmailWindow.Error.SendFailed", "Quick share upload error"));
				return false;
			} finally {
				IsBusy = false;
				GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested);
			}
		}

		private async System.Threading.Tasks.Task<bool> UploadFiles(List<SharedEmailFileItem> selectedFiles) {
			var settingsShare = SettingsService.GetSettings<SettingsShare>();
			// The configured quick-share storage is preferred. Otherwise the first stored account is
			// used and, below, remembered only when no storage id was set before.
			var account = AccountsProvider.Instance.Accounts.FirstOrDefault(x => x.ID == settingsShare.QuickShareStorageId)
				?? AccountsProvider.Instance.Accounts.FirstOrDefault();
			if (account == null) {
				await Dialog.subDialogOverlay.ShowDialog(DialogsUtil.Error(Loc.Get("ShareViaEmailWindow.Error.NoAccounts"), "Missing Information", "Storage Account"));
				return false;
			}

			if (!settingsShare.QuickShareStorageId.HasValue) {
				settingsShare.QuickShareStorageId = account.ID;
				settingsShare.Save();
			}

			// The files are uploaded into the account's temp folder. The transfer dialog closes
			// itself through StateChanged once the state reaches Completed.
			var targetFolder = await account.GetTempFolder();
			var transfer = new Transfer(selectedFiles.Select(x => x.Source.Model).ToList(), targetFolder, TransferType.Upload);
			var dialogViewModel = new TransferDialogViewModel(transfer).BuildUp(false);
			dialogViewModel.IsQuickShareUpload = true;
			transfer.StateChanged += (sender, e) => {
				if (transfer.State == TransferState.Completed) {
					dialogViewModel.CloseDialog(true);
				}
			};
			await Dialog.subDialogOverlay.ShowDialog(dialogViewModel);

			// A dialog closed before completion, or any failed file, aborts the send.
			if (transfer.State != TransferState.Completed || transfer.FailedFilesCount > 0) {
				return false;
			}

			var connectionManager = ConnectionManagerProvider.GetConnectionManager(account);
			// Links point to the uploaded copies, which are resolved through the transfer result,
			// not to the original source items.
			foreach (var item in selectedFiles) {
				var resultFile = transfer.GetResult(item.Source.Model);
				item.Link = await connectionManager.GetShareLink(resultFile);
			}
			return true;
		}

		/// <summary>
		/// Keeps the list most-recent-first without duplicates. With recents [b, a], sending "a; c"
		/// gives [a, b] and then [c, a, b]. The list is trimmed to 50 entries before saving.
		/// </summary>
		private void SaveRecentRecipients() {
			var settings = SettingsService.GetSettings<SettingsShare>();
			var recents = settings.RecentRecipients;
			foreach (var recipient in GetRecipients()) {
				recents.RemoveAll(x => string.Equals(x, recipient, StringComparison.OrdinalIgnoreCase));
				recents.Insert(0, recipient);
			}
			if (recents.Count > 50) {
				recents.RemoveRange(50, recents.Count - 50);
			}
			settings.Save();
		}

		private void OnCancel() {
			CloseDialog(false);
		}
	}
}
