using System;
using System.Threading.Tasks;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Transfers;
using NeatView.Misc;

public sealed partial class DownloadCommandHandler
{
    private static FileEntryBase ToFileEntry(BrowserItemViewModel item)
    {
        return item.Model;
    }

    /// <summary>
    /// The download launch has no main window, so the program ends once its transfer is over
    /// (whatever the outcome; a failure is logged).
    /// </summary>
    private static void OnTransferDone(Task<TransferState> transfer)
    {
        if (transfer.IsFaulted)
        {
            Serilog.Log.Error(transfer.Exception, "Download from the command line failed");
        }

        GuiUtils.Invoke(ShutdownApplication, false);
    }
}
