/*
 * Yields two fixed directory entries, each tagged with the account's ID and a localized name, as
 * the top level of this connection's file listing.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using System.Collections.Generic;

namespace GoogleDrive {
    public class ConnectionManager : ConnectionManagerBase {
        public override IEnumerable<FileEntryBase> Files_GetTopLevelEntries() {
            // The IDs are fixed strings rather than fetched values, and new entries are built each
            // time the sequence is enumerated.
            yield return new FileEntry(this.Account.ID) { ID = "driveMy", Name = Loc.Get("MyDrive"), Type = StorageEntryType.Directory, IsDirectory = true };
            yield return new FileEntry(this.Account.ID) { ID = "driveShared", Name = Loc.Get("SharedWithMe"), Type = StorageEntryType.Directory, IsDirectory = true };
        }
    }
}
