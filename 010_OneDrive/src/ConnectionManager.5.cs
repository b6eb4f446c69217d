/*
 * Lists a directory by lazily yielding exactly one folder entry, a parent-directory link owned by
 * the current account, whatever directory is passed.
 */
using System.Collections.Generic;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;

namespace OneDrive
{
    public class ConnectionManager : ConnectionManagerBase
    {
        public IEnumerable<FileEntryBase> GetDirectoryListing(string directory)
        {
            // The directory argument is unused, so every call gives this same entry with a fixed
            // ID.
            yield return new FileEntry(Account.ID)
            {
                ID = ".ParentDir",
                Name = Loc.Get("Navigator.Commons.ParentDir"),
                Type = StorageEntryType.Folder,
                IsDirectory = true,
            };
        }
    }
}
