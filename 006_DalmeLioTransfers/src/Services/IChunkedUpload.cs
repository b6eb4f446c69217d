using DalmeLio.Core.Models;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DalmeLio.Transfers.Services
{
    /// <summary>
    /// Resumable upload: prepare once, read the last position, then upload chunks from that offset.
    /// </summary>
    public interface IChunkedUpload
    {
        /// <summary>
        /// Must run before GetLastPosition or UploadChunk for this file.
        /// </summary>
        Task PrepareChunkUpload(TransferFile file, FileEntryBase destinationFolder);
        /// <summary>
        /// Return last uploaded position of a file being uploaded in chunks.
        /// </summary>
        Task<long> GetLastPosition(TransferFile file);
        /// <summary>
        /// Uploads a file chunk to the destination folder.
        /// </summary>
        /// <returns>The file entry created after some chunks were uploaded. Only required during the upload of the final chunk.</returns>
        Task<FileEntryBase> UploadChunk(Stream stream, long offset, TransferFile file, FileEntryBase destinationFolder, Action<long> bytesTransferred, CancellationToken cancellationToken);
    }
}
