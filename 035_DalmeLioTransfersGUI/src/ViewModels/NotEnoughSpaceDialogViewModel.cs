/*
 * Warns that the target lacks free space and shows how many more bytes are needed. The user can
 * cancel, or retry, which asks the space checker again in the background. The dialog closes with
 * Retry only when the new check reports zero missing bytes. Otherwise it stays open with a
 * refreshed amount.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.GUI.Views;
using DalmeLio.Transfers.Transfers;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Transfers.GUI.ViewModels
{
    public class NotEnoughSpaceDialogViewModel : DialogViewModel<NotEnoughSpaceDialog>
    {
        private readonly TransferType _transferType;
        private readonly string _targetSpaceOwnerName;
        private readonly FreeSpaceChecker _spaceChacker;
        private long _additionalSpaceNeeded;
        /// <summary>
        /// Cleared while a background check runs and set again when it completes; CanRetry uses it
        /// to disable the Retry button meanwhile.
        /// </summary>
        private bool _readyForCalculations = true;
        private NotEnoughSpaceAction _selectedAction;

        /// <summary>
        /// Chooses the name shown in the header. When the folder's account has ID 1000, the folder
        /// ID is passed to DriveInfo and the drive name is used; for any other account, its title
        /// is used.
        /// </summary>
        public NotEnoughSpaceDialogViewModel(FreeSpaceChecker spaceChacker, long additionalSpaceNeeded, FileEntryBase folder, TransferType transferType)
        {
            _transferType = transferType;
            _spaceChacker = spaceChacker;
            _additionalSpaceNeeded = additionalSpaceNeeded;
            var account = AccountsProvider.Instance.Get(folder.AccountId);
            if (account.ID == 1000)
            {
                var di = new System.IO.DriveInfo(folder.ID);
                _targetSpaceOwnerName = di.Name;
            }
            else
            {
                _targetSpaceOwnerName = account.Title;
            }
        }

        public string HeaderText
        {
            get { return Loc.Get("NotEnoughSpaceHeaderFormat", _targetSpaceOwnerName); }
        }

        /// <summary>
        /// Combines the formatted byte count with the transfer type's enum name in lower case, and
        /// is re-read after each failed retry.
        /// </summary>
        public string SubHeaderText
        {
            get
            {
                var amountString = CommonHelper.FormatSize(_additionalSpaceNeeded);
                var typeString = _transferType.ToString().ToLower();
                return Loc.Get("NotEnoughSpaceSubheaderFormat", amountString, typeString);
            }
        }

        public NotEnoughSpaceAction SelectedAction
        {
            get { return _selectedAction; }
            private set { _selectedAction = value; }
        }

        public ICommand CancelCommand
        {
            get { return new DelegateCommand(OnCancel); }
        }

        public ICommand RetryCommand
        {
            get { return new DelegateCommand(OnRetry, CanRetry); }
        }

        private void OnCancel()
        {
            SelectedAction = NotEnoughSpaceAction.Cancel;
            CloseDialog(true);
        }

        /// <summary>
        /// Starts the check on the thread pool and chains the completion handler, which runs even
        /// if the check throws.
        /// </summary>
        private void OnRetry()
        {
            Task.Run(RetryCheck).ContinueWith(OnRetryCompleted);
        }

        private bool CanRetry()
        {
            return _readyForCalculations;
        }

        /// <summary>
        /// If the checker throws, the assignment is skipped and the previous amount stays, so the
        /// dialog remains open.
        /// </summary>
        private async Task RetryCheck()
        {
            _readyForCalculations = false;
            _additionalSpaceNeeded = await _spaceChacker.GetAmountOfAdditionalBytesNeeded();
        }

        /// <summary>
        /// Re-enables Retry and closes the dialog only when the new amount is exactly zero.
        /// </summary>
        private void OnRetryCompleted(Task task)
        {
            _readyForCalculations = true;
            if (_additionalSpaceNeeded == 0)
            {
                SelectedAction = NotEnoughSpaceAction.Retry;
                CloseDialog(true);
            }
            else
            {
                GuiUtils.Invoke(RetryCompletedInUi);
            }
        }

        /// <summary>
        /// Runs on the UI thread: it makes the Retry button's enabled state be queried again and
        /// refreshes the sub-header with the new amount.
        /// </summary>
        private void RetryCompletedInUi()
        {
            CommandManager.InvalidateRequerySuggested();
            RaisePropertyChanged(() => SubHeaderText);
        }
    }
}
