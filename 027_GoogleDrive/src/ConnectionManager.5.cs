/*
 * Builds the fixed top-level listing for a storage account as two folder entries, each tagged with
 * the current account's ID and given a stored ID and a localized display name.
 */
using DalmeLio.Browser;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using System.Collections.Generic;

namespace GoogleDrive
{
    public class ConnectionManager: ConnectionManagerBase
    {
        private IEnumerable<FileEntryBase> GetRootEntries(EntryPathParam path)
        {
            // Entries are yielded lazily, so each enumeration creates new FileEntry objects; both
            // set Type and IsDirectory together so they are treated as folders.
            yield return new FileEntry(Account.ID)
            {
                ID = f.bt(2081704026),
                Name = Loc.Get(f.bt(2081704280)),
                Type = StorageEntryType.Folder,
                IsDirectory = true
            };
            yield return new FileEntry(Account.ID)
            {
                ID = f.bt(2081704015),
                Name = Loc.Get(f.bt(2081704261)),
                Type = StorageEntryType.Folder,
                IsDirectory = true
            };
        }

    }
}
