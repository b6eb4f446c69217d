/*
 * A view model for the failed-items dialog opened from TransferDialogViewModel. It shares that
 * parent's state through Vm, so bindings can read the parent's FailedFiles. It lets the user view
 * one file's error details, retry the failed files through the parent, or send the latest log
 * through IErrorReportService, with results shown in the dialog's ErrorsOverlay.
 */
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Services;
using DalmeLio.Transfers.GUI.Views;
using System;
using System.Windows.Input;

namespace DalmeLio.Transfers.GUI.ViewModels
{
    public class TransferErrorDialogViewModel : DialogViewModel<TransferErrorsDialog>
    {
        public TransferErrorDialogViewModel(TransferDialogViewModel vm)
        {
            Vm = vm;
        }

        public TransferDialogViewModel Vm { get; }
        public IErrorReportService ErrorReportService { get; set; }

        public override Object Icon => FlatIcon.Get(UiTheme.IconOutboundTransfer);

        public override String Title => Loc.Get("transfer_errors");
        public ICommand RetryFailedItemsCommand => new DelegateCommand(OnRetryFailedItems);

        public ICommand ShowErrorDetailsCommand => new DelegateCommand<TransferFile>(OnShowErrorDetails);

        public ICommand SendReportCommand => new DelegateCommand(OnSendReport);

        /// <summary>
        /// This is async void, so every exception has to be caught inside, or it would crash the
        /// dispatcher. Errors are shown in an error dialog, and the success message is shown only
        /// when sending succeeds.
        /// </summary>
        private async void OnSendReport()
        {
            try
            {
                IsBusy = true;
                await ErrorReportService.SendLatestLog(UiTheme.SendReportExtraInfo);
            }
            catch (Exception ex)
            {
                Dialog.ErrorsOverlay.ShowDialog(DialogsUtil.Error(ex.Message, "alert_show_error_details", "lbl_details"));
                return;
            }
            finally
            {
                IsBusy = false;
            }

            Dialog.ErrorsOverlay.ShowDialog(
                DialogsUtil.Information(Loc.Get("lbl_autoupdate_sent_report_success")));
        }

        /// <summary>
        /// Shows the chosen failed file's stored error details in an error dialog.
        /// </summary>
        private void OnShowErrorDetails(TransferFile file)
        {
            Dialog.ErrorsOverlay.ShowDialog(DialogsUtil.Error(file.ErrorDetails, "alert_show_error_details", "lbl_details"));
        }

        private void OnRetryFailedItems()
        {
            // The retry runs through the parent's command, which resets the failed items and may
            // start the transfer again. Only after that is this dialog closed with a true result.
            Vm.RetryFailedItems.Execute(null);
            CloseDialog(true);
        }
    }
}
