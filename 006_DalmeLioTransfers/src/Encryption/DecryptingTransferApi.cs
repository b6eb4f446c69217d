using System;
using System.IO;
using System.Threading.Tasks;
using DalmeLio.Transfers.Encryption.Crypto;
using DalmeLio.Transfers.Transfers;

namespace DalmeLio.Transfers.Encryption
{
    /// <summary>
    /// TransferApi decorator that transparently decrypts .ftpiex downloads.
    /// GetDownloadStream returns plaintext; all other methods delegate to inner.
    /// </summary>
    public class DecryptingTransferApi : TransferApiBase
    {
        /// <summary>
        /// Source of the encrypted container bytes; every read of the underlying file goes through
        /// it.
        /// </summary>
        private readonly TransferApiBase _inner;
        private readonly DalmelioEncryptionContainer.DecryptionPlan _plan;

        public DecryptingTransferApi(TransferApiBase inner,
            DalmelioEncryptionContainer.DecryptionPlan plan)
            : base(inner.ServiceAccountRef)
        {
            _inner = inner;
            _plan = plan;
            SettingsService = inner.SettingsService;
        }

        /// <summary>
        /// Chunked reads are offered only when the inner source offers them, because each plaintext
        /// range is served by range reads on the inner file.
        /// </summary>
        public override bool SupportsChunkedDownload => _inner.SupportsChunkedDownload;

        /// <summary>
        /// Reports the plaintext size from the plan instead of asking the inner source, which would
        /// return the larger encrypted size.
        /// </summary>
        public override Task<long> GetFileSize(TransferFile file) =>
            Task.FromResult(_plan.PlaintextSize);

        public override Task<string> GetDownloadUri(TransferFile file) =>
            _inner.GetDownloadUri(file);

        /// <summary>
        /// Full-file decrypt: reads the encrypted data via byte-range
        /// reads, then decrypts it on a worker thread.
        /// </summary>
        public override async Task<Stream> GetDownloadStream(TransferFile file)
        {
            // The reader is bounded by the encrypted size, since it reads the stored container and
            // not plaintext.
            using (var reader = CreateInnerDecryptor(file))
            {
                // The whole file is decrypted into memory on a worker thread, so memory use grows
                // with the plaintext size.
                byte[] plaintext = await Task.Run(() =>
                    _plan.DecryptAll(reader.ReadBytes));
                return new StreamProxy(new MemoryStream(plaintext, false), plaintext.Length);
            }
        }

        /// <summary>
        /// Chunked download: fetches a plaintext byte range.
        /// </summary>
        public override Task<Stream> GetDownloadStream(TransferFile file, long offset, long length)
        {
            // Not disposed here: ownership passes to the range stream, which must release it when
            // the caller disposes the returned stream.
            var reader = CreateInnerDecryptor(file);
            var chunkReader = _plan.OpenRangeStream(offset, length, reader.ReadBytes, reader);
            return Task.FromResult<Stream>(new StreamProxy(chunkReader, length));
        }

        private RangeReader CreateInnerDecryptor(TransferFile file)
        {
            return new RangeReader(_inner, file, _plan.EncryptedSize);
        }
    }
}
