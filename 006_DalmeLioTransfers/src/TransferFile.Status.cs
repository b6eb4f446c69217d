using DalmeLio.Core.Models;
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Transfers
{
    public partial class TransferFile
    {
        private bool _skipped;

        /// <summary>
        /// The wrapped entry, under the name the transfer views read.
        /// </summary>
        public FileEntryBase FileItem => File;

        /// <summary>
        /// True once the item needs no more work in this run: it arrived, it failed or it was
        /// skipped. ResetFailedItems puts failed items back to pending.
        /// </summary>
        public bool Done => State == ItemTransferState.Completed || State == ItemTransferState.Failed;

        /// <summary>
        /// Set when the item was left out on purpose (an existing file kept, a folder skipped); it
        /// then counts as completed without having been sent.
        /// </summary>
        public bool Skipped
        {
            get { return _skipped; }
            set { _skipped = value; }
        }

        public override string ToString()
        {
            return File == null ? base.ToString() : File.ToString();
        }
    }
}
