/*
 * Builds two fixed folder entries for the current account, with IDs "trash" and "recent" and
 * localized names. Each entry is marked as a directory through both Type and IsDirectory.
 */
using System.Collections.Generic;
using GoogleDrive.Models;
using GoogleDrive.Extensions;
using GoogleDrive.Utils;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;

namespace GoogleDrive
{
    public class ConnectionManager : ConnectionManagerBase
    {
        /// <summary>
        /// Because this is an iterator, each enumeration creates new FileEntry objects, so
        /// Account.ID and the localized names are read at enumeration time.
        /// </summary>
        public IEnumerable<FileEntryBase> TrashBinFiles
        {
            get
            {
                yield return new FileEntry(Account.ID)
                {
                    ID = "trash",
                    Name = Loc.Get("gid_trash"),
                    Type = StorageEntryType.Directory,
                    IsDirectory = true,
                };
                yield return new FileEntry(Account.ID)
                {
                    ID = "recent",
                    Name = Loc.Get("gid_recent"),
                    Type = StorageEntryType.Directory,
                    IsDirectory = true,
                };
            }
        }
    } // class
} // namespace
