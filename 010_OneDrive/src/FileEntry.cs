using System;
using DalmeLio.Core.Models;
using OneDrive.Models;

namespace OneDrive
{
    /// <summary>
    /// A OneDrive file or folder; its ID is the drive item's ID. Items shared from another drive
    /// keep that drive's item as RemoteItem, so their content is listed from there.
    /// </summary>
    [Serializable]
    public class FileEntry : FileEntryBase
    {
        private FileEntry()
        {
        }

        public FileEntry(int accountId) : base(accountId)
        {
        }

        public FileEntry(int accountId, FileObject item) : base(accountId)
        {
            item.FillEntry(this);
        }

        /// <summary>
        /// The item in the other drive this entry stands for; null for the account's own items.
        /// </summary>
        public FileObject RemoteItem { get; set; }
    }
}
