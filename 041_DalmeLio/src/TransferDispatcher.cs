/*
 * Starts file transfers through the injected windowed transfer service and keeps a process-wide
 * count of transfers still running. StartNew creates a transfer and optionally configures it. A
 * fully native transfer runs on a thread pool thread; any other runs through the service. A
 * continuation then lowers the count. When the source is a browser view, the continuation also
 * reloads that view's folder if it is the transfer target. HasActiveTransfers reads the shared
 * count from any thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Browser;
using DalmeLio.Browser.Browser;
using DalmeLio.Core.Exceptions;
using DalmeLio.Transfers.GUI.Services.Implementation;
using NeatView.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Transfers;
using DalmeLio.Transfers.Services.Implementation;
using DalmeLio.Transfers.Services;
using DalmeLio.Transfers.GUI.Dialogs;
using ITransfer = DalmeLio.Transfers.Services.ITransferService;

public sealed class TransferDispatcher : ITransfer
{
    /// <summary>
    /// Static, so the count spans every dispatcher instance; changed only through Interlocked
    /// calls.
    /// </summary>
    private static int _activeTransferCount;

    private readonly WindowedTransferService _windowedTransferService;

    public TransferDispatcher( WindowedTransferService windowedTransferService )
    {
        _windowedTransferService = windowedTransferService;
    }

    /// <summary>
    /// CompareExchange with 0 and 0 is an atomic read: it writes 0 only when the value already is
    /// 0, so the count never changes. With two transfers started and one finished, the count is 1
    /// and this returns true.
    /// </summary>
    public static bool HasActiveTransfers() => Interlocked.CompareExchange( ref _activeTransferCount, 0, 0 ) > 0;

    public async Task<TransferState> StartNew( List<FileEntryBase> files,
        FileEntryBase target,
        bool withQueue = false,
        object sourceViewModel = null,
        bool nativeTransfer = false,
        Action<Transfer> configureTransfer = null )
    {
        var transferService = GetTransferService( nativeTransfer );
        var createdTransfer = transferService.Create( files, target, withQueue );
        // The callback sees the transfer before it starts, so settings it makes apply to the run.
        configureTransfer?.Invoke( createdTransfer );

        // Any other type, or null, yields null, which skips the status text, the error dialog and
        // the folder reload.
        var browserViewModel = sourceViewModel as BrowserViewModel;

        // Increment before creating the task so that HasActiveTransfers() always returns
        // true from the moment of the call, regardless of when the thread pool schedules work.
        Interlocked.Increment( ref _activeTransferCount );
        Task<TransferState> transferTask;

        if( createdTransfer.IsFullyNative )
        {
            transferTask = StartNativeTransfer( withQueue, browserViewModel, createdTransfer );
        }
        else
        {
            transferTask = transferService.StartNew( createdTransfer );
        }

        // Decrement regardless of outcome so the flag never gets stuck high.
        // As 018's transfer service does, the pane that shows the target folder loads it again.
        _ = transferTask.ContinueWith( _ =>
        {
            Interlocked.Decrement( ref _activeTransferCount );
            if( browserViewModel != null )
                GuiUtils.Invoke( () =>
                {
                    // Runs on the UI thread; the null-conditional skips the reload when no folder
                    // is shown.
                    if( target == browserViewModel.Content.CurrentFolder?.Model )
                        browserViewModel.OnTransferMutationApplied();
                }, true );
        } );

        return await transferTask;
    }

    private static void StartIndicateOperationInProgress( Transfer transferData, FileEntryBase target, BrowserViewModel sourceViewModel )
    {
        if( sourceViewModel == null )
        {
            return;
        }

        var browserViewModel = sourceViewModel;
        // Only the folder currently on screen is marked busy.
        if( target != browserViewModel.Content.CurrentFolder.Model )
        {
            return;
        }

        // Blocks until the UI thread has marked the shown folder busy; the mark is cleared when the transfer ends.
        var folder = browserViewModel.Content.CurrentFolder;
        GuiUtils.Invoke( () => folder.IsBusy = true, wait: true );
        transferData.StateChanged += ( s, e ) =>
        {
            // Any of the three terminal states clears the mark; intermediate state changes leave
            // it set.
            if( transferData.State is TransferState.Completed or TransferState.Failed or TransferState.Cancelled )
            {
                GuiUtils.Invoke( () => folder.IsBusy = false );
            }
        };
    }

    private static async Task<TransferState> StartNativeTransfer( bool withQueue , BrowserViewModel sourceViewModel , Transfer transferData )
    {
        try
        {
            sourceViewModel?.Window.UpdateStatus( withQueue ? StringTable.Lookup( 807471190 ) : StringTable.Lookup( 807471231 ) );
            // The copy runs on a thread pool thread so the caller's thread is not held. An
            // exception becomes a Failed result after an error dialog, so this path does not
            // return a faulted task.
            await Task.Run( transferData.StartNatively );

            return TransferState.Completed;
        }
        catch( Exception ex )
        {
            sourceViewModel?.Window.Show( DialogsUtil.ErrorV2( ex, null ) );
            return TransferState.Failed;
        }
        finally
        {
            // Runs after both outcomes, so the status text set above is cleared when the transfer
            // ends.
            sourceViewModel?.Window.ClearStatus();
        }
    }

    private TransferServiceBase GetTransferService( bool native )
    {
        // The same windowed service is returned for either value of the flag.
        return _windowedTransferService;
    }
}
