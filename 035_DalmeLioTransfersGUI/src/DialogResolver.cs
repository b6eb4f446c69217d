/*
 * Answers a transfer's conflict and error questions by showing a dialog view model on an overlay
 * and returning the user's choice. Each Resolve method first takes the one-slot semaphore, so only
 * one dialog is shown at a time and other callers wait their turn. The dialog being shown is kept
 * in a volatile field, which IsWaitingForUser reads and DismissPrompt uses to close it from
 * another thread. Cancelling a file-exists or folder-error dialog stops the transfer and throws
 * OperationCanceledException.
 */
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.GUI.ViewModels;
using DalmeLio.Transfers.Transfers;
using NeatView.Controls;
using NeatView.ViewModels;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DalmeLio.Transfers.GUI
{
    public class DialogResolver : ITransferConflictResolver, ITransferUserPrompt
    {
        private readonly SubDialogOverlay _dialog;

        private readonly Transfer _transfer;

        /// <summary>
        /// Starts with one free slot, so a second prompt waits until the first dialog closes and
        /// its method releases the slot in finally.
        /// </summary>
        private readonly SemaphoreSlim _prompting = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Set once the user ticks apply-for-all in a file-exists dialog; from then on every later
        /// conflict gets this action without a dialog.
        /// </summary>
        private FileExistsAction? _applyToAll = null;

        private DialogViewModel dialog = null;

        public DialogResolver(SubDialogOverlay dialog, Transfer transfer)
        {
            this._dialog = dialog;
            this._transfer = transfer;
        }

        public bool IsWaitingForUser => Volatile.Read(ref this.dialog) != null;

        public void DismissPrompt()
        {
            // One snapshot of the field, so a dialog closing meanwhile cannot turn it null between
            // the check and the close call.
            var currentDialog = Volatile.Read(ref this.dialog);
            if (currentDialog == null)
                return;

            Application app = Application.Current;
            if (app == null)
                return;

            // Closing is queued on the UI thread without waiting, and any exception from it is
            // swallowed.
            _ = app.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    await currentDialog.CloseDialog(false);
                }
                catch (Exception) { }
            });
        }

        private async Task ShowDialogUIAsync(DialogViewModel dialog)
        {
            // Published before showing and cleared in finally, so IsWaitingForUser is true while
            // the dialog is up and goes back to false even if showing throws.
            Volatile.Write(ref this.dialog, dialog);
            try
            {
                // InvokeAsync with an async lambda yields the inner task; awaiting that too waits
                // until the dialog closes, not just until it opens.
                var task = await Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    await _dialog.ShowDialog(dialog, true, null, true, false, default(Thickness));
                });
                await task;
            }
            finally
            {
                Volatile.Write(ref this.dialog, null);
            }
        }

        public virtual async Task<FileExistsAction> ResolveFileExists(FileEntryBase file, FileEntryBase existingFile)
        {
            await _prompting.WaitAsync();
            try
            {
                // Checked only after the semaphore is held, so callers queued behind the dialog
                // that set it return at once.
                if (_applyToAll.HasValue)
                    return _applyToAll.Value;

                var vm = new FileExistsDialogViewModel(file, existingFile);
                await ShowDialogUIAsync(vm);

                if (!vm.DialogResult)
                {
                    _transfer.Stop();
                    throw new OperationCanceledException("Cancelled by user");
                }

                if (vm.ApplyForAll)
                    _applyToAll = vm.SelectedAction;

                return vm.SelectedAction;
            }
            finally
            {
                _prompting.Release();
            }
        }

        public virtual async Task<FolderCreationErrorAction> ResolveFolderCreationError(FileEntryBase folder, Exception ex)
        {
            await _prompting.WaitAsync();
            try
            {
                var vm = new FolderErrorDialogViewModel(folder, ex);
                await ShowDialogUIAsync(vm);

                if (!vm.DialogResult)
                {
                    _transfer.Stop();
                    throw new OperationCanceledException("Cancelled by user");
                }

                return vm.SelectedAction;
            }
            finally
            {
                _prompting.Release();
            }
        }

        public virtual async Task<NotEnoughSpaceAction> ResolveNotEnoughSpace(FreeSpaceChecker freeSpaceChecker, long bytesNeeded, FileEntryBase destinationFolder)
        {
            await _prompting.WaitAsync();
            try
            {
                var vm = new NotEnoughSpaceDialogViewModel(freeSpaceChecker, bytesNeeded, destinationFolder, this._transfer.Type);
                await ShowDialogUIAsync(vm);
                // Unlike the other two methods, this returns the selected action without looking
                // at DialogResult.
                return vm.SelectedAction;
            }
            finally
            {
                _prompting.Release();
            }
        }
    }
}
