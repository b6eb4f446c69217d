/*
 * Yields the account's two root folder entries, whose IDs are Root and SharedDrivesRoot, with
 * localized names.
 */
using System.Collections.Generic;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;

namespace GoogleDrive
{
    public partial class ConnectionManager : ConnectionManagerBase
    {
        /// <summary>
        /// Because of yield return, the entries are built anew on each enumeration, and Account and
        /// the localized names are read only at that point.
        /// </summary>
        public override IEnumerable<FileEntryBase> Roots()
        {
            yield return new FileEntry(Account.ID) { ID = Root, Name = Loc.Get("google_root_my_drive"), Type = StorageEntryType.Folder, IsDirectory = true };
            yield return new FileEntry(Account.ID) { ID = SharedDrivesRoot, Name = Loc.Get("google_root_shared_drives"), Type = StorageEntryType.Folder, IsDirectory = true };
        }
    }
}
