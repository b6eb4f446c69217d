/*
 * Starts file transfers by choosing the popup or windowed transfer service, creating the transfer,
 * and running it either natively on a worker thread or through that service. When it ends, the
 * browser pane showing the target folder is told the transfer changed it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Browser.Browser;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.GUI.Services.Implementation;
using DalmeLio.Transfers.Services;
using DalmeLio.Transfers.Services.Implementation;
using DalmeLio.Transfers.Transfers;
using NeatView.Misc;

public sealed class TransferService : ITransferService
{
    private readonly PopupTransferService popup;
    private readonly WindowedTransferService windowed;

    public TransferService(
        PopupTransferService popup,
        WindowedTransferService windowed)
    {
        this.popup = popup;
        this.windowed = windowed;
    }

    public async Task<TransferState> StartNew(
        List<FileEntryBase> srcPaths,
        FileEntryBase target,
        bool uploadToDir = false,
        object arg = null,
        bool windowedMode = false,
        Action<Transfer> onTransferCreated = null)
    {
        var transferService = GetTransferService(windowedMode);

        var win = arg as BrowserViewModel;

        var transfer = transferService.Create(
                srcPaths,
                target,
                uploadToDir);
        // The callback sees the transfer before it starts.
        onTransferCreated?.Invoke(transfer);

        Task<TransferState> transferTask = null;

        if (transfer.IsFullyNative)
            transferTask = RunNativeTransferAsync(uploadToDir, win, transfer);
        else
            transferTask = transferService.StartNew(transfer);

        // Refresh the open folder once the transfer has finished.
        transferTask.ContinueWith(_ =>
        {

            // The continuation is not awaited and runs whether the transfer completed, failed or
            // was cancelled, so the result may be returned before the pane refreshes.
            ApplyTransferTargetsToPanes(transfer, target, win);

        });

        return await transferTask;
    }

    private static async Task<TransferState> RunNativeTransferAsync(bool uploadToDir, BrowserViewModel win, Transfer transfer)
    {
        try
        {
            // Status text differs for uploads into a directory and is cleared in finally on
            // success and failure alike; any exception shows an error dialog and becomes a Failed
            // result.
            win?.Window.UpdateStatus(Loc.Get(uploadToDir ? StringTable.Lookup(-1905616754) : StringTable.Lookup(-1905616653)), false);
            await Task.Run(() => transfer.StartNatively());
        }
        catch (Exception ex)
        {
            win?.Window.Show(DialogsUtil.ErrorV2(ex, "417", "28"));
            return TransferState.Failed;
        }
        finally
        {

            win?.Window.ClearStatus();
        }

        return TransferState.Completed;
    }

    private TransferServiceBase GetTransferService(bool windowedMode)
    {
        // An explicit windowedMode always wins; otherwise the popup service is used only in main
        // mode.
        if (windowedMode)
            return windowed;

        if (Global.IsMainMode)
            return popup;
        else
            return windowed;
    }


    private static void ApplyTransferTargetsToPanes(
     Transfer transfer,
     FileEntryBase target,
     BrowserViewModel win)
    {
        if (win == null)
            return;

        // Refreshes only when the target is the folder the pane currently shows.
        if (target != win.Content.CurrentFolder.Model)
            return;

        GuiUtils.Invoke(() =>
        {
            win.OnTransferMutationApplied();
        }, true);
    }
}
