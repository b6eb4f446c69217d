/*
 * Reports a folder that could not be created and lets the user retry, skip, or view the exception
 * message. SelectedAction starts as Unknown, so the caller can tell a button choice from a
 * dismissal.
 */
using System;
using System.Windows.Input;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.GUI.Views;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Transfers.GUI.ViewModels
{
    public class FolderErrorDialogViewModel : DialogViewModel<FolderErrorDialog>
    {
        private FolderCreationErrorAction _selectedAction;
        private readonly Exception _exception;
        private readonly FileEntryBase _folder;

        public FolderErrorDialogViewModel(FileEntryBase folder, Exception exception)
        {
            _exception = exception;
            _folder = folder;
            // Unknown is the result the caller sees if neither Retry nor Skip closes the dialog.
            SelectedAction = FolderCreationErrorAction.Unknown;
        }

        public FileEntryBase Folder
        {
            get { return _folder; }
        }

        public ICommand SkipCommand
        {
            get { return new DelegateCommand(OnSkip); }
        }

        public ICommand RetryCommand
        {
            get { return new DelegateCommand(OnRetry); }
        }

        public ICommand ShowDetailsCommand
        {
            get
            {
                return new DelegateCommand(OnShowDetails);
            }
        }

        public FolderCreationErrorAction SelectedAction
        {
            get { return _selectedAction; }
            private set { _selectedAction = value; }
        }

        /// <summary>
        /// Shows the exception's message in a separate error dialog on the folder overlay. It does
        /// not close this dialog or change SelectedAction, so the user still has to choose.
        /// </summary>
        private async void OnShowDetails()
        {
            await Dialog.FolderOverlay.ShowDialog(DialogsUtil.Error(_exception.Message, "Message",
                "CreateFolderErrorTitle"));
        }

        /// <summary>
        /// Retry and Skip each store their action before closing, so the result is set by the time
        /// the caller's wait ends.
        /// </summary>
        private void OnRetry()
        {
            SelectedAction = FolderCreationErrorAction.Retry;
            CloseDialog(true);
        }

        private void OnSkip()
        {
            SelectedAction = FolderCreationErrorAction.Skip;
            CloseDialog(true);
        }
    }
}
