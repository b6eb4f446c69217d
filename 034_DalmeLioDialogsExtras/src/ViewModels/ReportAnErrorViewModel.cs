/*
 * Backs the report-an-error dialog by posting the typed description, and optionally the latest log
 * text, as JSON on a background thread. The send command is enabled only when a description exists
 * and no send is running. IsBusy and CanExecute are refreshed before and after the send, so the
 * button stays disabled while it runs. Success shows a confirmation and closes the dialog with
 * true; any exception shows an error message and leaves the dialog open.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using RalroRel;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.Extras.Models;
using DalmeLio.Dialogs.Extras.Views;

namespace DalmeLio.Dialogs.Extras.ViewModels {
	public class ReportAnErrorViewModel : DialogViewModel<ReportAnErrorDialog> {
		private string errorDescription;
		private readonly RelayCommand sendErrorReportCommand;
		private bool isAttachErrorLogAllowed = true;

		public ReportAnErrorViewModel() {
			// CanExecute is CanSendErrorReport, so it must be re-queried by hand whenever IsBusy
			// or the description changes.
			this.sendErrorReportCommand = new RelayCommand(new Action(this.SendErrorReport), new Func<bool>(this.CanSendErrorReport), false);
		}

		public string ErrorDescription {
			get => errorDescription;
			set {
				if (value == this.errorDescription)
					return;

				this.errorDescription = value;

				SendErrorReportCommand.RaiseCanExecuteChanged();

				RaisePropertyChanged(nameof(ErrorDescription));
			}
		}

		public bool IsAttachErrorLogAllowed {
			get => isAttachErrorLogAllowed;
			set => isAttachErrorLogAllowed = value;
		}

		public RelayCommand SendErrorReportCommand => this.sendErrorReportCommand;

		public override string Title => "Report an error";

		public override object Icon => FlatIcon.Get("ActivityLog");

		private async void SendErrorReport() {
			IsBusy = true;

			SendErrorReportCommand.RaiseCanExecuteChanged();

			try {
				await Task.Run(this.PostErrorReport);

				await Dialog.DialogOverlay.ShowDialog(DialogsUtil.Information("Error report has been sent"), false, null, true, false);

				CloseDialog(true);
			} catch (Exception) {
				await Dialog.DialogOverlay.ShowDialog(DialogsUtil.Error(null, MessageBoxButton.OK), false, null, true, false);
			} finally {
				IsBusy = false;

				SendErrorReportCommand.RaiseCanExecuteChanged();
			}
		}

		private void PostErrorReport() {
			ErrorReportRequestModel errorReportRequestModel = new ErrorReportRequestModel()
			{
				Text = this.ErrorDescription,
				Log = this.IsAttachErrorLogAllowed ? ReadLatestLog() : null
			};

			new HttpClient(ServiceEndpoints.BaseUrl + "/error-report", "application/json", CommonHelper.ToJsonString(errorReportRequestModel), "POST").GetResponse(true);
		}

		private string ReadLatestLog() {
			string empty;

			string str = Path.Combine(AppInfoProvider.Instance.DataDir, "Logs");

			if (!Directory.Exists(str)) {
				// A missing folder yields null, so no log is attached, while an empty folder
				// yields an empty string.
				return null;
			}

			// Takes the file whose full path sorts last in descending string order, not by
			// timestamp; this is null when the folder has no files.
			string str1 = Directory.EnumerateFiles(str).OrderByDescending<string, string>(file => file).FirstOrDefault<string>();

			if (string.IsNullOrEmpty(str1)) {
				empty = string.Empty;
			} else {
				// ReadWrite sharing lets the file be read even while another handle has it open
				// for writing.
				using (FileStream fileStream = new FileStream(str1, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					using (StreamReader streamReader = new StreamReader(fileStream)) {
						empty = streamReader.ReadToEnd();
					}
				}
			}

			return empty;
		}

		private bool CanSendErrorReport() {
			if (base.IsBusy)
				return false;

			if (string.IsNullOrEmpty(this.ErrorDescription))
				return false;

			return true;
		}
	}
}
