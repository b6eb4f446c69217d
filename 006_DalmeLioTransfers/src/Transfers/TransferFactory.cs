using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// Runs a transfer without a window, for code that needs a file somewhere else before it can
    /// go on (e.g. an app that opens a copy in its work folder).
    /// </summary>
    public static class TransferFactory
    {
        /// <summary>
        /// Copies <paramref name="file"/> into <paramref name="destinationFolder"/> and returns the
        /// copy; an existing file of the same name is replaced. Throws when it did not arrive.
        /// </summary>
        public static async Task<FileEntryBase> Start(FileEntryBase file, FileEntryBase destinationFolder, TransferType type = TransferType.Copy)
        {
            var transfer = new Transfer(new List<FileEntryBase> { file }, destinationFolder, type);
            await transfer.Start().ConfigureAwait(false);

            var result = transfer.GetResult(file);
            if (transfer.State != TransferState.Completed || result == null)
            {
                var reason = transfer.GetFailedItems().FirstOrDefault()?.ErrorDetails
                             ?? transfer.TransferException?.Message
                             ?? transfer.State.ToString();
                throw new IOException($"{file?.Name} could not be transferred: {reason}");
            }
            return result;
        }
    }
}
