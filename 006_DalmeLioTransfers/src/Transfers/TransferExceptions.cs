using System;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// Thrown by an item processor when the item (file or folder) is to be left out; the transfer
    /// marks it skipped and goes on with the rest.
    /// </summary>
    public class FolderSkippedException : Exception
    {
        public FolderSkippedException()
            : base("The item was skipped.")
        {
        }

        public FolderSkippedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when the whole transfer is to end before its items are done, for example when the
    /// user answers Cancel to the lack of free space at the destination.
    /// </summary>
    public class TransferAbortedException : Exception
    {
        public TransferAbortedException()
            : base("The transfer was aborted.")
        {
        }

        public TransferAbortedException(string message)
            : base(message)
        {
        }
    }
}
