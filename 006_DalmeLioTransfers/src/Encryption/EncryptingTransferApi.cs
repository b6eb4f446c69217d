using System;
using System.IO;
using System.Threading.Tasks;
using DalmeLio.Transfers.Encryption.Crypto;
using DalmeLio.Transfers.Transfers;

namespace DalmeLio.Transfers.Encryption
{
    /// <summary>
    /// TransferApi decorator that transparently encrypts file content read
    /// through it, using the DalmeLio.Transfers.Encryption.Crypto API.
    /// </summary>
    public class EncryptingTransferApi : TransferApiBase
    {
        private readonly TransferApiBase _inner;
        private readonly DalmelioEncryptionContainer.EncryptionPlan _plan;

        public EncryptingTransferApi(TransferApiBase inner,
            DalmelioEncryptionContainer.EncryptionPlan plan)
            : base(inner.ServiceAccountRef)
        {
            _inner = inner;
            _plan = plan;
            SettingsService = inner.SettingsService;
        }

        /// <summary>
        /// Range reads of the encrypted output depend on range reads of the plaintext source.
        /// </summary>
        public override bool SupportsChunkedDownload => _inner.SupportsChunkedDownload;

        /// <summary>
        /// Callers see the container size, which differs from the inner plaintext size because of
        /// the container format.
        /// </summary>
        public override Task<long> GetFileSize(TransferFile file) =>
            Task.FromResult(_plan.EncryptedSize);

        public override Task<string> GetDownloadUri(TransferFile file) =>
            _inner.GetDownloadUri(file);

        /// <summary>
        /// Full-file encrypt: reads all plaintext via the inner API, encrypts,
        /// wraps the result as a Stream.
        /// </summary>
        public override async Task<Stream> GetDownloadStream(TransferFile file)
        {
            // The reader is bounded by the plaintext size, since the source file is unencrypted.
            using (var reader = CreateInnerDecryptor(file))
            {
                byte[] encrypted = await Task.Run(() => _plan.EncryptAll(reader.ReadBytes));
                return new StreamProxy(new MemoryStream(encrypted, false), encrypted.Length);
            }
        }

        /// <summary>
        /// Chunked read: returns a byte range of the encrypted output.
        /// </summary>
        public override Task<Stream> GetDownloadStream(TransferFile file, long offset, long length)
        {
            // The reader goes to the range stream and stays open until that stream is disposed.
            var reader = CreateInnerDecryptor(file);
            // Offset and length refer to positions in the encrypted output, not in the plaintext.
            var chunkReader = _plan.OpenRangeStream(offset, length, reader.ReadBytes, reader);
            return Task.FromResult<Stream>(new StreamProxy(chunkReader, length));
        }

        private RangeReader CreateInnerDecryptor(TransferFile file)
        {
            return new RangeReader(_inner, file, _plan.PlaintextSize);
        }
    }
}
