/*
 * Runs FTP uploads and downloads for one account over two separate, lazily opened connections.
 * Uploads go in chunks to a ".part" file, which is renamed to its real name after the final chunk.
 * Downloads hand back an FtpStream at once, while a background task writes the file into it.
 * Dispose releases both connections.
 */
using ComponentPro.IO;
using ComponentPro.Net;
using FTP.Logic;
using FTP.Models;
using DalmeLio.Core.Base;
using DalmeLio.Core.Enums;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.Services;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace FTP
{
    public partial class TransferApi : TransferApiBase, IChunkedUpload, IDisposable
    {
        /// <summary>
        /// Download and upload use separate connections, so one kind of transfer never waits on the
        /// other's session.
        /// </summary>
        IRemoteFileSystem _downloadConnection;
        IRemoteFileSystem _uploadConnection;
        /// <summary>
        /// Last-use times, passed by ref so EnsureConnected can read and update them.
        /// </summary>
        DateTime uploadLastRequest;
        DateTime downloadLastRequest;

        public TransferApi(AccountBase acc) : base(acc)
        {
        }

        private Account Ftpaccount => ServiceAccount as Account;
        private Api FtpApi => Api as Api;

        public override UploadMode UploadMode => UploadMode.ChunkedUpload;

        private IRemoteFileSystem DownloadConnection
        {
            get
            {
                // The first access creates and connects a file system. Later accesses go through
                // EnsureConnected with the last-use time.
                if (_downloadConnection == null)
                {
                    _downloadConnection = FtpApi.CreateFileSystem();
                    FtpApi.ConnectWithRetry(_downloadConnection);
                    downloadLastRequest = DateTime.Now;
                }
                else
                    FtpApi.EnsureConnected(_downloadConnection, ref downloadLastRequest);
                return _downloadConnection;
            }
        }

        private IRemoteFileSystem UploadConnection
        {
            get
            {
                if (_uploadConnection == null)
                {
                    _uploadConnection = FtpApi.CreateFileSystem();
                    FtpApi.ConnectWithRetry(_uploadConnection);
                    uploadLastRequest = DateTime.Now;
                }
                else
                    FtpApi.EnsureConnected(_uploadConnection, ref uploadLastRequest);
                return _uploadConnection;
            }
        }
       

        public Task PrepareChunkUpload(TransferFile file, FileEntryBase destinationFolder)
        {
            // The upload target is the folder ID joined with the file name plus ".part", so a
            // partial upload never takes the final name.
            file.UploadUri = $"{CommonHelper.PathCombine(destinationFolder.ID, file.Name)}.part";
            return Task.CompletedTask;
        }

        /// <summary>
        /// Resume point: the current size of the ".part" file on the server, or 0 when ReceiveInfo
        /// returns null.
        /// </summary>
        public Task<long> GetLastPosition(TransferFile file)
        {
            return Task.Run(() =>
            {
                var info = FtpApi.ReceiveInfo(file.UploadUri);
                return info?.GetSize() ?? 0;
            });
        }

        public Task<FileEntryBase> UploadChunk(Stream stream, long offset, TransferFile file, FileEntryBase destinationFolder,
            Action<long> bytesTransferred, CancellationToken cancellationToken)
        {
            // The public overload runs the blocking upload on a thread-pool thread. The private
            // overload takes the token before the callback.
            return Task.Run(() => UploadChunk(stream, offset, file, destinationFolder, cancellationToken, bytesTransferred));
        }

        private FileEntryBase UploadChunk(Stream stream, long offset, TransferFile file, FileEntryBase destinationFolder,
            CancellationToken cancellationToken, Action<long> bytesTransferred)
        {
            FileSystemProgressEventHandler h = (sender, args) =>
            {
                // The transfer counts from the file start itself (offset 4096 plus 1000 bytes
                // sent is 5096); it is told the bytes of this chunk.
                bytesTransferred?.Invoke(args.NumberOfBytesTransferred);
                // Throwing inside the progress handler stops the upload from within the transfer
                // call.
                cancellationToken.ThrowIfCancellationRequested();
            };

            UploadConnection.Progress += h;
            try
            {
                UploadConnection.UploadFile(stream, file.UploadUri, offset, stream.Length);
            }
            finally
            {
                // The handler is removed even on failure, so handlers do not pile up on the reused
                // connection.
                UploadConnection.Progress -= h;
                // A cancellation takes priority over a failure raised by the transfer.
                if (cancellationToken.IsCancellationRequested)
                    cancellationToken.ThrowIfCancellationRequested();
            }

            // Only the final chunk ends exactly at the file size. For example, a 10000-byte file
            // sent at offset 8192 with 1808 bytes is renamed and returns an entry. Earlier chunks
            // return null.
            if (offset + stream.Length == file.Size)
            {
                var na = CommonHelper.PathCombine(destinationFolder.ID, file.Name);
                UploadConnection.Rename(file.UploadUri, na);
                var fileEntry = FtpApi.ReceiveInfo(na);
                return new FileEntry(Ftpaccount.ID, fileEntry);
            }
            return null;
        }

        public override Task<Stream> GetDownloadStream(TransferFile file)
        {
            return GetDownloadStream(file, 0, file.Size);
        }

        public override Task<Stream> GetDownloadStream(TransferFile file, long offset, long length)
        {
            // The download URL is used when present, otherwise the entry ID.
            return Task.FromResult(GetDownloadStream(string.IsNullOrEmpty(file.DownloadUrl) ? file.ID : file.DownloadUrl, offset, length));
        }

        private Stream GetDownloadStream(string path, long offset, long length)
        {
            // The stream is returned before any data arrives. Each DownloadFile write blocks until
            // the reader drains the previous block.
            var stream = new FtpStream(length); 
            Task.Run(() =>
            {
                // stream.Length is the requested length, so the server sends from offset for that
                // many bytes.
                DownloadConnection.DownloadFile(path, stream, offset, stream.Length);
            })
            .ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // Closing releases a reader waiting for the next block; the stream's end
                    // before its length fails the read.
                    stream.Close();
                }
            });
            return stream;
        }

        public override Task<string> GetDownloadUri(TransferFile file)
        {
            // The download URI is simply the remote path stored in the entry ID.
            return Task.FromResult(file.ID);
        }

        /// <summary>
        /// Connections that were never opened are skipped.
        /// </summary>
        public void Dispose()
        {
            _downloadConnection?.Dispose();
            _uploadConnection?.Dispose();
        }
    }
}
