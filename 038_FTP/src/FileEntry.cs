/*
 * Builds browser file entries from FTP listing objects. The remote id serves as both ID and full
 * path, and the kind is set from the directory flag. Its view model turns off share-as-link for
 * these entries.
 */
using System;
using FTP.Models;
using ComponentPro.IO;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Misc;
using Newtonsoft.Json;

namespace FTP
{
    [Serializable]
    public class FileEntry : FileEntryBase
    {
        private FileEntry()
        {

        }

        internal FileEntry(int accountId) : base(accountId)
        { }

        internal FileEntry(int accountId, FtpFileObject item)
            : base(accountId)
        {
            Name = item.GetName();
            IsDirectory = item.IsDirectory();
            if (IsDirectory)
                Type = StorageEntryType.Folder;
            else
                Type = StorageEntryType.File;
            // The listing's modification time is converted to local time for display.
            LastModification = item.GetLastModification().ToLocalTime();
            Size = item.GetSize();
            ID = item.GetId();
            // Paths start at the server's root, so the server path is also the account's path.
            FullName = item.GetId();
        }
    }

    public class FileEntryViewModel : StorageContentItemViewModel
    {
        public FileEntryViewModel(FileEntryBase model) : base(model)
        { }

        /// <summary>
        /// FTP entries never offer a shareable link.
        /// </summary>
        public override bool CanBeSharedAsLink => false;
    }
}
