/*
 * Carries one file of a Transfer into a destination folder and settles name clashes there. Process
 * chooses a server-side copy or move when both ends share a storage and nothing needs encrypting
 * or decrypting. Otherwise it streams the file through the destination account's transfer API,
 * reading through the source API, which is wrapped in an encrypting or decrypting decorator when a
 * plan exists. When ResolveItemExists accepts Replace, the file is written under a suffixed name
 * and RenameConflict then removes the old file and hands its name to the new one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Encryption;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.Encryption.Crypto;
using Serilog;

namespace DalmeLio.Transfers.Transfers {
    public class FileProcessor : ItemProcessor {

        /// <summary>
        /// Supplies the accounts, transfer type, resolver and optional encryptor or decryptor
        /// behind every choice here.
        /// </summary>
        private readonly Transfer _transfer;

        public CancellationToken CancelToken { get; set; }

        public FileProcessor(Transfer transfer) {
            _transfer = transfer;
        }

        /// <summary>
        /// Returns the entry created at the destination; the conflict rename runs after all three
        /// paths, so server-side results can also take a replaced file's name.
        /// </summary>
        public override async Task<FileEntryBase> Process(TransferFile file, FileEntryBase destinationFolder) {
            FileEntryBase resultFile;
            var conn = ConnectionManagerProvider.GetConnectionManager(_transfer.DestinationAccount);
            file.TransferredBytes = 0;
            if (this.CanServerSideCopy()) {
                resultFile = await conn.Copy(file.File, destinationFolder, null);
            } else if (this.CanServerSideMove()) {
                resultFile = await conn.Move(file.File, destinationFolder, null);
            } else {
                TransferApiBase transferApi = this.GetTransferApiDecorator(file);
                resultFile = await TransferApiProvider
                   .GetTransferApi(_transfer.DestinationAccount)
                   .Transfer(transferApi, file, destinationFolder, this.CancelToken, _transfer);
            }
            await this.RenameConflict(conn, file, resultFile);
            return resultFile;
        }

        /// <summary>
        /// Called when the destination already holds a same-named file. On Replace, the source
        /// entry's Name and FullName are changed in place by appending a fixed marker plus the
        /// extension, so the upload avoids the clash, and the existing file is kept for
        /// RenameConflict. Any other answer throws FolderSkippedException.
        /// </summary>
        public override async Task<FileEntryBase> ResolveItemExists(TransferFile item, FileEntryBase existingFile) {
            var action = await _transfer.Resolver.ResolveFileExists(item.File, existingFile);
            if (action == FileExistsAction.Replace) {
                var file = item.File;
                file.Name = file.Name + "_unreadable_" + item.File.Extension;
                file = item.File;
                file.FullName = file.FullName + "_unreadable_" + item.File.Extension;
                item.ExistingFileToDelete = existingFile;
                return item.File;
            }
            throw new FolderSkippedException();
        }

        /// <summary>
        /// Failures are swallowed so that RenameConflict still attempts the rename.
        /// </summary>
        private async Task RemoveItem(FileEntryBase item) {
            try {
                await ConnectionManagerProvider.GetConnectionManager(_transfer.DestinationAccount).Remove(item);
            } catch (Exception) {
            }
        }

        private TransferApiBase GetTransferApiDecorator(TransferFile file) {
            TransferApiBase transferApi = TransferApiProvider.GetTransferApi(_transfer.SourceAccount);
            // Encryption is checked first, so if both sides have a plan for this file only the
            // encrypting wrapper is used.
            var encryptionPlan = _transfer.Encryptor?.GetPlan(file.File);
            if (encryptionPlan != null)
                return new EncryptingTransferApi(transferApi, encryptionPlan);

            var decryptionPlan = _transfer.Decryptor?.GetPlan(file.File);
            if (decryptionPlan != null)
                return new DecryptingTransferApi(transferApi, decryptionPlan);

            return transferApi;
        }

        private async Task RenameConflict(ConnectionManagerBase conn, TransferFile file, FileEntryBase resultFile) {
            if (file.ExistingFileToDelete != null) {
                try {
                    // The old file is removed first so that its name is free for the rename.
                    await this.RemoveItem(file.ExistingFileToDelete);

                    await conn.Rename(resultFile, file.ExistingFileToDelete.Name);
                    file.File.Name = resultFile.Name;
                    file.File.FullName = resultFile.FullName;
                    file.ExistingFileToDelete = null;
                } catch (Exception ex) {
                    // Only logged: Process still returns the result, and ExistingFileToDelete
                    // keeps its value.
                    Log.Error(ex, ".Rename: old file failed to rename to new file name");
                }
            }
        }

        /// <summary>
        /// Any encryptor or decryptor means the bytes must pass through this process, which rules
        /// out server-side copy and move.
        /// </summary>
        private bool ShouldPostProcess() {
            return _transfer.Encryptor != null || _transfer.Decryptor != null;
        }

        /// <summary>
        /// The bitwise test is true only when every bit of CopyFile is set in the destination API's
        /// CopySupport.
        /// </summary>
        private bool CanServerSideCopy() {
            return this.ShouldPostProcess() == false && _transfer.IsWithinStorage && _transfer.Type == TransferType.Copy &&
                   (ApiProvider.GetApi(_transfer.DestinationAccount).CopySupport & CopyMethodOptions.CopyFile) == CopyMethodOptions.CopyFile;
        }

        private bool CanServerSideMove() {
            return this.ShouldPostProcess() == false && _transfer.IsWithinStorage && _transfer.Type == TransferType.Move &&
                   (ApiProvider.GetApi(_transfer.DestinationAccount).MoveSupport & MoveMethodOptions.Default) == MoveMethodOptions.Default;
        }
    }
}
