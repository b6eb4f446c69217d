using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;
using Renci.SshNet;

namespace SFTP
{
    /// <summary>
    /// Reads files of an SFTP account as streams and writes streams into its folders, over the
    /// Api's pooled connections. A download is fed into an SftpStream by a pooled connection in the
    /// background while the transfer reads it; an upload is written straight to the server.
    /// </summary>
    public class TransferApi : TransferApiBase
    {
        private const int BufferSize = 64 * 1024;

        public TransferApi(AccountBase account) : base(account)
        {
        }

        private Api SftpApi => (Api)Api;

        public override bool SupportsChunkedDownload => true;

        /// <summary>
        /// Entries keep their server path as ID.
        /// </summary>
        public override Task<string> GetDownloadUri(TransferFile file)
        {
            return Task.FromResult(file.ID);
        }

        public override Task<long> GetFileSize(TransferFile file)
        {
            return Task.Run(() => SftpApi.Execute(client => client.GetAttributes(file.ID).Size));
        }

        public override Task<Stream> GetDownloadStream(TransferFile file)
        {
            return GetDownloadStream(file, 0, file.Size);
        }

        public override Task<Stream> GetDownloadStream(TransferFile file, long offset, long length)
        {
            var stream = new SftpStream(length);
            var path = file.ID;
            Task.Run(() =>
            {
                try
                {
                    SftpApi.Execute(client =>
                    {
                        using (var source = client.OpenRead(path))
                        {
                            if (offset > 0)
                            {
                                source.Seek(offset, SeekOrigin.Begin);
                            }

                            var buffer = new byte[BufferSize];
                            long left = length;
                            while (left > 0)
                            {
                                var read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                                if (read <= 0)
                                {
                                    throw new EndOfStreamException($"{path} ended {left} bytes before the expected end.");
                                }

                                stream.Write(buffer, 0, read);
                                left -= read;
                            }
                        }

                        return true;
                    });
                }
                catch (Exception ex)
                {
                    // A reader waiting on the stream gets the failure instead of waiting forever.
                    stream.Fail(ex);
                }
            });
            return Task.FromResult<Stream>(stream);
        }

        /// <summary>
        /// Writes the file as file.Name into the destination folder (an existing file of that name
        /// is overwritten) and returns its entry as the server reports it.
        /// </summary>
        protected override Task<FileEntryBase> UploadFile(Stream source, long length, TransferFile file, FileEntryBase destinationFolder,
            Action<long> bytesTransferred, CancellationToken cancellationToken)
        {
            return Task.Run(() => SftpApi.Execute(client =>
            {
                var path = CommonHelper.PathCombine(destinationFolder.ID, file.Name);
                using (var target = client.Open(path, FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[BufferSize];
                    long total = 0;
                    while (total < length)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, length - total));
                        if (read <= 0)
                        {
                            break;
                        }

                        target.Write(buffer, 0, read);
                        total += read;
                        bytesTransferred?.Invoke(total);
                    }
                }

                return SftpApi.CreateFileEntry(client, path);
            }), cancellationToken);
        }
    }
}
