/*
 * Declares how a transfer of entries into a destination folder is started, returning a
 * TransferState.
 */
using DalmeLio.Transfers.Transfers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalmeLio.Transfers.Services
{
    public interface ITransferService
    {
        /// <summary>
        /// Every argument after destinationFolder is optional, and isMove is false unless the
        /// caller sets it.
        /// </summary>
        Task<TransferState> StartNew(List<Core.Models.FileEntryBase> items, Core.Models.FileEntryBase destinationFolder, bool isMove = false, object target = null, bool forceWindowed = false, Action<Transfer> initCallback = null);
    }
}
