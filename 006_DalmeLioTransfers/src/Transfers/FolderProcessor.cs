using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Enums;
using Serilog;
using System;
using System.Threading.Tasks;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// Processes (creates and copies or moves if supported) folders on the destination connection.
    /// </summary>
    public class FolderProcessor : ItemProcessor
    {
        private readonly Transfer transfer;

        public FolderProcessor(Transfer transfer)
        {
            this.transfer = transfer;
        }

        /// <summary>
        /// On failure the resolver decides: Skip raises FolderSkippedException, Retry reruns the
        /// whole method, anything else rethrows the original exception.
        /// </summary>
        public override async Task<FileEntryBase> Process(TransferFile folder, FileEntryBase destinationFolder)
        {
            try
            {
                var destinationConnectionManager = ConnectionManagerProvider.GetConnectionManager(transfer.DestinationAccount);

                FileEntryBase folderOnDestination;
                // Copy is checked before Move; each check also requires the matching transfer
                // type, so at most one branch can apply.
                if (IsFastOperationSupported())
                {
                    folderOnDestination = await destinationConnectionManager.Copy(folder.File, destinationFolder, null);
                }
                else if (IsEfficientMoveSupported())
                {
                    folderOnDestination = await destinationConnectionManager.Move(folder.File, destinationFolder, null);
                }
                else
                {
                    // Without a server-side operation only the empty folder is created here; its
                    // contents are handled as separate items.
                    folderOnDestination = await destinationConnectionManager.CreateDirectory(folder.Name, destinationFolder);
                }
                return folderOnDestination;
            }
            catch (Exception ex)
            {
                FolderCreationErrorAction res = await transfer.Resolver.ResolveFolderCreationError(folder.File, ex);
                switch (res)
                {
                    case FolderCreationErrorAction.Skip: throw new FolderSkippedException();
                    // Retry recurses with no limit, so repeated Retry answers keep calling Process
                    // until it succeeds or the user picks another action.
                    case FolderCreationErrorAction.Retry: return await Process(folder, destinationFolder);
                    default: throw;
                }
            }
            
        }

        /// <summary>
        /// Returns whether it is more efficient to use Copy API operation (where all files are stored on the provider's servers) or transfer the files.
        /// For example, Copying within the same S3 bucket is very efficient regardless of the number of files or their size.
        /// </summary>
        private bool IsFastOperationSupported()
        {
            return transfer.IsWithinStorage && transfer.Type == Enums.TransferType.Copy && ApiProvider.GetApi(transfer.DestinationAccount).CopySupport.HasFlag(BulkSupport.EfficientCopyAvailable);
        }

        /// <summary>
        /// Moving is almost always more efficient done on the server, where we don't need to download and reupload all files.
        /// </summary>
        private bool IsEfficientMoveSupported()
        {
            return transfer.IsWithinStorage && transfer.Type == Enums.TransferType.Move && ApiProvider.GetApi(transfer.DestinationAccount).MoveSupport.HasFlag(BulkSupport.EfficientMoveAvailable);
        }

        public override async Task<FileEntryBase> ResolveItemExists(TransferFile folder, FileEntryBase existingFolder)
        {
            // When the folder already exists, a server-side copy or move of the folder is not run,
            // so its contents are queued explicitly to be processed one by one.
            if ((IsFastOperationSupported() || IsEfficientMoveSupported() ))
            {
                var sourceConnectionManager = ConnectionManagerProvider.GetConnectionManager(transfer.SourceAccount);
                var filesInFolder = await sourceConnectionManager.GetFolderContent(folder.File);
                // add sub contents after the current item so that they don't get processed before the folder itself
                TransferCollection subContentItem = await transfer.Content.AddCollection(folder.FullName, filesInFolder);
            }
            // The existing folder is reused as the destination rather than replaced.
            return existingFolder;
        }
    }
}
