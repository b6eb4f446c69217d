using System;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;

namespace WebDav
{
    /// <summary>
    /// Files are read with GET and written with PUT at their address, signed with the account's
    /// credentials (the defaults of TransferApiBase); this class turns the entries' IDs into full
    /// addresses and describes the uploaded file as the account's entry.
    /// </summary>
    public class TransferApi : TransferApiBase
    {
        public TransferApi(AccountBase account) : base(account)
        {
        }

        private Api DavApi => (Api)Api;

        public override Task<string> GetDownloadUri(TransferFile file)
        {
            return Task.FromResult(DavApi.GetClient().ResolveFullUrl(file.ID));
        }

        protected override Task<string> GetUploadUrl(TransferFile file, FileEntryBase destinationFolder)
        {
            var address = CommonHelper.PathCombine(destinationFolder.ID, Uri.EscapeDataString(file.Name));
            return Task.FromResult(DavApi.GetClient().ResolveFullUrl(address));
        }

        /// <summary>
        /// A PUT answers with no body: the entry is made from the name and the folder.
        /// </summary>
        protected override FileEntryBase TextToFileEntry(string serializedObject, TransferFile file, FileEntryBase destinationFolder)
        {
            var address = CommonHelper.PathCombine(destinationFolder.ID, Uri.EscapeDataString(file.Name));
            return new FileEntry(ServiceAccount.ID)
            {
                ID = address,
                Name = file.Name,
                FullName = FileEntry.ToPath(address),
                Size = file.Size,
                IsDirectory = false,
                Type = StorageEntryType.File,
                LastModification = DateTime.Now
            };
        }
    }
}
