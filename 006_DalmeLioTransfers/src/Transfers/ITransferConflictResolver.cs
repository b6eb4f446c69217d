using System;
using System.Threading.Tasks;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// Decides what a transfer does when it meets a problem it cannot settle on its own. The
    /// transfer asks from its worker tasks, possibly several at once, and waits for the answer.
    /// </summary>
    public interface ITransferConflictResolver
    {
        /// <summary>
        /// A file named like <paramref name="file"/> already exists in the destination folder.
        /// </summary>
        Task<FileExistsAction> ResolveFileExists(FileEntryBase file, FileEntryBase existingFile);

        /// <summary>
        /// Creating <paramref name="folder"/> at the destination failed with <paramref name="ex"/>.
        /// </summary>
        Task<FolderCreationErrorAction> ResolveFolderCreationError(FileEntryBase folder, Exception ex);

        /// <summary>
        /// The destination lacks <paramref name="bytesNeeded"/> bytes for the rest of the transfer.
        /// </summary>
        Task<NotEnoughSpaceAction> ResolveNotEnoughSpace(FreeSpaceChecker freeSpaceChecker, long bytesNeeded, FileEntryBase destinationFolder);
    }

    /// <summary>
    /// A resolver that asks a person; the transfer reports IsWaitingForUser from it and closes an
    /// open prompt when it is stopped.
    /// </summary>
    public interface ITransferUserPrompt
    {
        bool IsWaitingForUser { get; }

        void DismissPrompt();
    }
}
