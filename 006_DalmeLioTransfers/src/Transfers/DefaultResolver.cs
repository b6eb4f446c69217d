/*
 * Settles every transfer conflict without asking anyone, returning an already-completed task with
 * a fixed choice for each kind.
 */
using System;
using System.Threading.Tasks;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Encryption.Crypto;
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Transfers.Transfers {
    /// <summary>
    /// Resolver that always pick default actions.
    /// </summary>
    public sealed class DefaultResolver : ITransferConflictResolver {

        /// <summary>
        /// Replace makes FileProcessor upload under a suffixed name, remove the existing file and
        /// take its name.
        /// </summary>
        public Task<FileExistsAction> ResolveFileExists(FileEntryBase file, FileEntryBase existingFile) => Task.FromResult(FileExistsAction.Replace);

        public Task<FolderCreationErrorAction> ResolveFolderCreationError(FileEntryBase folder, Exception ex) => Task.FromResult(FolderCreationErrorAction.ThrowError);

        /// <summary>
        /// Checker and byte count are ignored; a shortage always cancels.
        /// </summary>
        public Task<NotEnoughSpaceAction> ResolveNotEnoughSpace(
            FreeSpaceChecker      freeSpaceChecker,
            long                  bytesNeeded,
            FileEntryBase         destinationFolder) => Task.FromResult(NotEnoughSpaceAction.Cancel);
    }
}
