/*
 * Runs a transfer as an entry in the transfers popup and returns a task that completes with the
 * transfer's final state. The task is completed from the transfer's StateChanged event, one second
 * after it reaches Finished, Error or Stopped, so the entry stays visible briefly before the
 * caller resumes.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.GUI.ViewModels;
using DalmeLio.Transfers.Services.Implementation;
using DalmeLio.Transfers.Transfers;
using System;
using System.Threading.Tasks;

namespace DalmeLio.Transfers.GUI.Services.Implementation
{
    public class PopupTransferService : TransferServiceBase
    {
        private readonly ISettingsService _settingsService;
        private readonly TransfersPopupViewModel _vm;
        private readonly ITriggerService _triggerService;

        public PopupTransferService(ISettingsService settingsService, TransfersPopupViewModel vm, ITriggerService triggerService)
        {
            this._settingsService = settingsService;
            this._vm = vm;
            this._triggerService = triggerService;
        }

        public override async Task<TransferState> StartNew(Transfer transfer)
        {
            var vm = new TransferDialogViewModel(transfer).BuildUp(false);
            _vm.AddNew(vm);

            var tcs = new TaskCompletionSource<TransferState>();
            transfer.StateChanged += (s, e) =>
            {
                if (e.NewState == TransferState.Finished || e.NewState == TransferState.Error || e.NewState == TransferState.Stopped)
                {
                    // TrySetResult lets the first terminal state win; any later terminal event
                    // leaves the result unchanged instead of throwing.
                    _ = Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith(_ => tcs.TrySetResult(e.NewState));
                }
            };

            return await tcs.Task;
        }
    }
}
