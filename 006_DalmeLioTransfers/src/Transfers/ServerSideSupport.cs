using DalmeLio.Core.Models;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// The TransferSupport flags that let a single file be copied on the server instead of being
    /// downloaded and uploaded. The processors only ask for it within one storage account.
    /// </summary>
    public static class CopyMethodOptions
    {
        public const TransferSupport CopyFile = TransferSupport.SameAccount | TransferSupport.Files;
    }

    /// <summary>
    /// The TransferSupport flags that let a single file be moved on the server within one storage
    /// account.
    /// </summary>
    public static class MoveMethodOptions
    {
        public const TransferSupport Default = TransferSupport.SameAccount | TransferSupport.Files;
    }

    /// <summary>
    /// The TransferSupport flags that let a whole folder, with everything in it, be copied or moved
    /// in one server call.
    /// </summary>
    public static class BulkSupport
    {
        public const TransferSupport EfficientCopyAvailable = TransferSupport.SameAccount | TransferSupport.Folder;

        public const TransferSupport EfficientMoveAvailable = TransferSupport.SameAccount | TransferSupport.Folder;
    }
}
