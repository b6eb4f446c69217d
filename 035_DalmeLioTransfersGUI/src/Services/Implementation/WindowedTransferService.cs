/*
 * Runs a transfer in its own dialog window and returns a task that completes with the transfer's
 * state once that window closes. The view model's Finished event closes the window on the UI
 * thread unless a completed transfer should stay open, and the window's Closed event then sets the
 * result. Errors while showing or closing the window fault the task instead.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.GUI.ViewModels;
using DalmeLio.Transfers.Services.Implementation;
using DalmeLio.Transfers.Transfers;
using NeatView.Misc;
using NeatView.Views;
using System;
using System.Threading.Tasks;

namespace DalmeLio.Transfers.GUI.Services.Implementation
{
    public class WindowedTransferService : TransferServiceBase
    {
        private readonly ISettingsService _settingsService;

        public WindowedTransferService(ISettingsService settingsService)
        {
            this._settingsService = settingsService;
        }

        public override async Task<TransferState> StartNew(Transfer transfer)
        {
            var vm = new TransferDialogViewModel(transfer).BuildUp(false);
            var tcs = new TaskCompletionSource<TransferState>();
            var window = new Dialog(vm);
            // Subscribed before the window is shown, so closing it by hand also completes the
            // task, with whatever state the transfer is in then, which need not be a finished one.
            window.Closed += finish;

            vm.Finished += (s, e) =>
            {
                // A completed transfer's window stays open when the transfer settings say so.
                if (transfer.State == TransferState.Completed
                    && _settingsService?.GetSettings<DalmeLio.Core.Models.Settings.SettingsTransfers>()?.AutoCloseWindowOnTransferFinish == false)
                    return;
                try
                {
                    // Finished comes from the transfer's worker thread; the window is closed on the
                    // UI thread, and its Closed event then completes the task.
                    GuiUtils.Invoke(window.Close, true);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            };

            try
            {
                GuiUtils.Invoke(window.Show, true);
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return await tcs.Task;

            void finish(object sender, System.EventArgs e)
            {
                try
                {
                    tcs.TrySetResult(transfer.State);
                    // Unhooked before Close is called again so this handler cannot run a second
                    // time.
                    window.Closed -= finish;
                    try
                    {
                        window.Close();
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
