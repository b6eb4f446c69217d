/*
 * Backs the bug report dialog. The user enters a description, an optional email and whether to
 * attach the error log, and SendErrorReportCommand passes them to the injected ErrorReportService.
 * The command is enabled only while the dialog is not busy and the description is non-empty. On
 * success a confirmation is shown and the dialog closes; on failure an error is shown and the
 * dialog stays open for another try.
 */
using DalmeLio.Core.Localization;
using DalmeLio.Core.Services;

using DalmeLio.Dialogs.Extras.Views;
using GalaSoft.MvvmLight.Command;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Windows.Input;

namespace DalmeLio.Dialogs.Extras.ViewModels
{
    public class ReportBugDialogViewModel : DialogViewModel<ReportBugDialog>
    {
        private string _errorDescription;
        private string _email;
        private IErrorReportService _errorReportService;
        private readonly RelayCommand _sendErrorReportCommand;

        public ReportBugDialogViewModel()
        {
            _sendErrorReportCommand = new RelayCommand(async () =>
                {
                    // Disabling the command before the await stops a second click from starting a
                    // parallel send.
                    IsBusy = true;
                    SendErrorReportCommand.RaiseCanExecuteChanged();
                    try
                    {
                        try
                        {
                            await ErrorReportService
                                .SendBugReport(ErrorDescription, IsAttachErrorLogAllowed, Email);
                            // The message opens on the dialog's own ReportOverlay, above the form.
                            await Dialog.ReportOverlay.ShowDialog(DialogsUtil.Information(Loc.Get("DialogSendErrorReportMessage")));
                            CloseDialog(true);
                        }
                        catch (Exception e)
                        {
                            // There is no CloseDialog here, so the entered text is kept and the
                            // user can send again.
                            await Dialog.ReportOverlay.ShowDialog(DialogsUtil.Error(null, "Failed to submit report.",
                                "Submit failed."));
                        }
                    }
                    finally
                    {
                        IsBusy = false;
                        SendErrorReportCommand.RaiseCanExecuteChanged();
                    }
                },
                () => !IsBusy && !string.IsNullOrEmpty(ErrorDescription));
        }

        public IErrorReportService ErrorReportService
        {
            get => _errorReportService;
            set => _errorReportService = value;
        }

        public string ErrorDescription
        {
            get => _errorDescription;
            set
            {
                if (value == _errorDescription)
                    return;
                _errorDescription = value;
                // Raised after the field is set so the predicate sees the new text; clearing the
                // description to empty disables sending.
                SendErrorReportCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged(nameof(ErrorDescription));
            }
        }


        public string Email
        {
            get => _email;
            set
            {
                if (value == _email)
                    return;
                _email = value;
                // Email is not part of the command predicate, so it may stay empty or null.
                RaisePropertyChanged(nameof(Email));
            }
        }

        protected override ICommand EscCommand => CloseCommand;

        /// <summary>
        /// Defaults to true, so the log is attached unless the user turns it off.
        /// </summary>
        public bool IsAttachErrorLogAllowed { get; set; } = true;
        public RelayCommand SendErrorReportCommand => _sendErrorReportCommand;
        public override string Title => Loc.Get("ReportABug");

        public override object Icon => FlatIcon.Get("Bug");
        
        protected override bool IsFocused()
        {
            return base.Dialog.IsKeyboardFocusWithin;
        }
    }
}
