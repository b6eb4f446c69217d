/*
 * Builds a decryption plan for each encrypted file in a transfer by reading the start of its
 * download and passing it, with the password, to the container's plan builder. Decrypt finds the
 * items, awaits LoadPlan for each in turn, and stores each plan keyed by its item, where GetPlan
 * reads it back. Password is read while each plan is built, so set it before calling Decrypt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Transfers.Enums;
using Serilog;

namespace DalmeLio.Transfers.Encryption
{
    public class TransferDecryptor : IBuildUpInitialize
    {
        private readonly Transfers.Transfer transfer;
        private string password;
        private FileEntryBase decryptedFileItem;
        private bool decryptionDone;
        /// <summary>
        /// Keyed by item; running Decrypt again overwrites the plan for any item it finds again.
        /// </summary>
        private readonly Dictionary<FileEntryBase, Crypto.DalmelioEncryptionContainer.DecryptionPlan> plans = new();
        
        public TransferDecryptor(Transfers.Transfer transfer)
        {
            this.transfer = transfer;
        }
        
        public float DecryptionProgress => 0.0f;
        
        public string Password
        {
            get => password;
            set => password = value;
        }
        
        public FileEntryBase DecryptedFileItem
        {
            get => decryptedFileItem;
            private set => decryptedFileItem = value;
        }
        
        public bool DecryptionDone
        {
            get => decryptionDone;
            private set => decryptionDone = value;
        }

        public Crypto.DalmelioEncryptionContainer.DecryptionPlan GetPlan(FileEntryBase item)
        {
            // A null item returns null rather than reaching TryGetValue, which throws on a null
            // key.
            if (item is not null && plans.TryGetValue(item, out var plan)) return plan;
            return null;
        }

        public void OnBuiltUp()
        {
        }

        public void Cancel()
        {
        }

        public void Cleanup()
        {
        }

        public async Task Decrypt()
        {
            // Items count as encrypted by their name alone, and directories are skipped.
            var items = transfer.Items.FindAll(item => item.Type != StorageEntryType.Directory && Crypto.DalmelioEncryptionContainer.IsEncrypted(item.Name));
            // Plans load one at a time; if one fails, the loop stops and plans already stored are
            // kept.
            foreach (var item in items) plans[item] = await LoadPlan(item);
        }

        private async Task<Crypto.DalmelioEncryptionContainer.DecryptionPlan> LoadPlan(FileEntryBase item)
        {
            var transferFile = new TransferFile(item);
            var transferApi = TransferApiProvider.GetTransferApi(transfer.SourceAccount);
            if (string.IsNullOrEmpty(item.DownloadUrl))
            {
                // The fetched URL is stored on the item, so later loads reuse it.
                item.DownloadUrl = await transferApi.GetDownloadUri(transferFile);
            }

            // Only the header is needed, capped at 64 KiB: a size of 1000 reads 1000 bytes, while
            // a size of 0 or 1,000,000 reads 65536.
            var downloadLength = item.Size > 0 ? Math.Min(item.Size, 65536L) : 65536L;
            // With chunked download, only that byte range is requested; otherwise the whole stream
            // is opened and wrapped in an 81920-byte buffer, and downloadLength is not used.
            using var stream = transferApi.SupportsChunkedDownload
                ? await transferApi.GetDownloadStream(transferFile, 0L, downloadLength)
                : new BufferedStream(await transferApi.GetDownloadStream(transferFile), 81920);
            try
            {
                return Crypto.DalmelioEncryptionContainer.CreateDecryptionPlan(stream, Password);
            }
            catch (InvalidDataException ex)
            {
                throw new UiException(ex.Message);
            }
        }
    }
}
