using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.Transfers;

namespace DalmeLio.Transfers.Services.Implementation
{
    /// <summary>
    /// A way of running transfers (in a window, in the popup list, ...): Create builds the
    /// transfer and StartNew runs it and completes with its final state.
    /// </summary>
    public abstract class TransferServiceBase
    {
        /// <summary>
        /// A transfer of <paramref name="files"/> into <paramref name="target"/>; a move when
        /// <paramref name="isMove"/> is set, a copy otherwise.
        /// </summary>
        public virtual Transfer Create(List<FileEntryBase> files, FileEntryBase target, bool isMove = false)
        {
            return new Transfer(files, target, isMove ? TransferType.Move : TransferType.Copy);
        }

        public abstract Task<TransferState> StartNew(Transfer transfer);
    }
}
