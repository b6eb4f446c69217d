using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ComponentPro.IO;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;

namespace FTP
{
    /// <summary>
    /// The upload of files that do not go in chunks (empty files, or chunked transfers switched
    /// off in the settings): written in one go under their own name.
    /// </summary>
    public partial class TransferApi
    {
        protected override Task<FileEntryBase> UploadFile(Stream source, long length, TransferFile file, FileEntryBase destinationFolder,
            Action<long> bytesTransferred, CancellationToken cancellationToken)
        {
            return Task.Run<FileEntryBase>(() =>
            {
                var path = CommonHelper.PathCombine(destinationFolder.ID, file.Name);
                FileSystemProgressEventHandler h = (sender, args) =>
                {
                    bytesTransferred?.Invoke(args.NumberOfBytesTransferred);
                    cancellationToken.ThrowIfCancellationRequested();
                };

                UploadConnection.Progress += h;
                try
                {
                    UploadConnection.UploadFile(source, path, 0, length);
                }
                finally
                {
                    UploadConnection.Progress -= h;
                }

                cancellationToken.ThrowIfCancellationRequested();
                return new FileEntry(Ftpaccount.ID, FtpApi.ReceiveInfo(path));
            }, cancellationToken);
        }
    }
}
