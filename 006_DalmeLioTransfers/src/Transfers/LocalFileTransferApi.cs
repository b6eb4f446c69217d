using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// Reads and writes plain files of the local disk. By default an entry's ID is its full local
    /// path; a provider that stores local files under other IDs derives from it and maps them in
    /// GetLocalPath. The transfer also uses it, without an account, for its own working files
    /// (the archive it builds).
    /// </summary>
    public class LocalFileTransferApi : TransferApiBase
    {
        private const int BufferSize = 81920;

        public LocalFileTransferApi()
            : base(null)
        {
        }

        public LocalFileTransferApi(AccountBase account)
            : base(account)
        {
        }

        public override bool SupportsChunkedDownload => true;

        /// <summary>
        /// The local path of a file or folder entry.
        /// </summary>
        protected virtual string GetLocalPath(FileEntryBase entry)
        {
            return entry.ID;
        }

        public override Task<string> GetDownloadUri(TransferFile file)
        {
            return Task.FromResult(GetLocalPath(file.File));
        }

        public override Task<long> GetFileSize(TransferFile file)
        {
            return Task.FromResult(new FileInfo(GetLocalPath(file.File)).Length);
        }

        public override Task<Stream> GetDownloadStream(TransferFile file)
        {
            return Task.FromResult<Stream>(OpenRead(file));
        }

        public override Task<Stream> GetDownloadStream(TransferFile file, long offset, long length)
        {
            var stream = OpenRead(file);
            stream.Seek(offset, SeekOrigin.Begin);
            return Task.FromResult<Stream>(new BoundedReadStream(stream, length));
        }

        /// <summary>
        /// Writes the file into the local folder of <paramref name="destinationFolder"/>.
        /// </summary>
        protected override async Task<FileEntryBase> UploadFile(Stream source, long length, TransferFile file, FileEntryBase destinationFolder,
            Action<long> bytesTransferred, CancellationToken cancellationToken)
        {
            var path = Path.Combine(GetLocalPath(destinationFolder), file.Name);
            using (var target = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize, true))
            {
                await CopyWithProgress(source, target, bytesTransferred, cancellationToken).ConfigureAwait(false);
            }
            if (file.File?.LastModification != null)
            {
                try
                {
                    File.SetLastWriteTimeUtc(path, file.File.LastModification.Value.ToUniversalTime());
                }
                catch (Exception)
                {
                }
            }
            return CreateFileEntry(path, file, destinationFolder);
        }

        /// <summary>
        /// The entry of a file just written; the default describes it by its local path.
        /// </summary>
        protected virtual FileEntryBase CreateFileEntry(string localPath, TransferFile file, FileEntryBase destinationFolder)
        {
            var entry = CreateEntry(localPath);
            if (destinationFolder != null)
            {
                entry.AccountId = destinationFolder.AccountId;
                entry.FullName = CombinePath(destinationFolder.FullName, entry.Name);
            }
            return entry;
        }

        private Stream OpenRead(TransferFile file)
        {
            var path = GetLocalPath(file.File);
            if (string.IsNullOrEmpty(path))
                path = file.DownloadUrl;
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, true);
        }

        internal static FileEntryBase CreateEntry(string path)
        {
            var info = new FileInfo(path);
            return new DummyFileEntry
            {
                ID = info.FullName,
                Name = info.Name,
                FullName = info.FullName,
                Size = info.Exists ? info.Length : 0,
                IsDirectory = false,
                Type = StorageEntryType.File,
                LastModification = info.Exists ? info.LastWriteTimeUtc : (DateTime?)null
            };
        }

        internal static async Task<long> CopyWithProgress(Stream source, Stream target, Action<long> bytesTransferred, CancellationToken cancellationToken)
        {
            var buffer = new byte[BufferSize];
            long total = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await target.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                total += read;
                bytesTransferred?.Invoke(total);
            }
            return total;
        }
    }
}
