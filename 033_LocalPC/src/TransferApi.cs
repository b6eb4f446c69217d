using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;
using DalmeLio.Transfers.Transfers;

namespace LocalPC
{
    /// <summary>
    /// Reads files of the local computer as streams and writes streams into its folders, for
    /// transfers from or to the local account. The file work is LocalFileTransferApi's; this class
    /// maps the account's entries (the root among them) to local paths and describes new files
    /// as the account's entries.
    /// </summary>
    public class TransferApi : LocalFileTransferApi
    {
        public TransferApi(AccountBase account)
            : base(account)
        {
        }

        private Api LocalApi => (Api)Api;

        protected override string GetLocalPath(FileEntryBase entry)
        {
            return LocalApi.GetLocalPath(entry);
        }

        protected override FileEntryBase CreateFileEntry(string localPath, TransferFile file, FileEntryBase destinationFolder)
        {
            return (FileEntryBase)LocalApi.ToFileEntry(localPath) ?? base.CreateFileEntry(localPath, file, destinationFolder);
        }
    }
}
