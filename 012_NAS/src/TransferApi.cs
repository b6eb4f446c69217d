using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;
using DalmeLio.Transfers.Transfers;
using System.IO;

namespace NAS
{
    /// <summary>
    /// Reads and writes the share's files as local files (entries keep their full path as ID);
    /// new files are described as the account's entries.
    /// </summary>
    public class TransferApi : LocalFileTransferApi
    {
        public TransferApi(AccountBase account)
            : base(account)
        {
        }

        protected override FileEntryBase CreateFileEntry(string localPath, TransferFile file, FileEntryBase destinationFolder)
        {
            var entry = new FileInfo(localPath).ToFileEntry(ServiceAccount.ID);
            entry.FullName = destinationFolder?.FullName == null
                ? null
                : DalmeLio.Core.Misc.CommonHelper.PathCombine(destinationFolder.FullName, file.Name);
            return entry;
        }
    }
}
