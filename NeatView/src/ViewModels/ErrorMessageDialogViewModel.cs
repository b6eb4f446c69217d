using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using NeatView.Misc;

namespace NeatView.ViewModels
{
    /// <summary>
    /// The error dialog for an exception (DialogsUtil.ErrorV2): the readable text the
    /// application's ErrorMessageService gives for it, and a command that sends the latest log.
    /// </summary>
    public class ErrorMessageDialogViewModel : TextMessageDialogViewModel
    {
        private bool _reportSent;

        /// <summary>Set by the application at start-up.</summary>
        public static IErrorMessageService ErrorMessageService { get; set; }

        public ErrorMessageDialogViewModel(Exception exception, string fallbackText)
            : base(GetText(exception, fallbackText), MessageBoxButton.OK, MessageBoxImage.Error)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool CanSendReport => ErrorMessageService != null && Exception != null && !_reportSent;

        public ICommand SendReportCommand => new DelegateCommand(() => _ = SendReport(), () => CanSendReport);

        /// <summary>Sends the latest log with the error as summary (once).</summary>
        public async Task SendReport()
        {
            if (!CanSendReport)
                return;

            IsBusy = true;
            try
            {
                await ErrorMessageService.SendLatestLog(Exception.ToString());
                _reportSent = true;
                RaisePropertyChanged(nameof(CanSendReport));
            }
            finally
            {
                IsBusy = false;
            }
        }

        private static string GetText(Exception exception, string fallbackText)
        {
            if (exception == null)
                return fallbackText;
            var friendly = ErrorMessageService?.GetFriendlyText(exception);
            return string.IsNullOrEmpty(friendly) ? fallbackText : friendly;
        }
    }
}
