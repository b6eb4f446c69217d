using System.Collections.Generic;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;

namespace GoogleDrive
{
    /// <summary>
    /// Supplies virtual entry folders because the service exposes no browsable root; both folders
    /// belong to the current account.
    /// </summary>
    public class ConnectionManager : ConnectionManagerBase
    {
        /// <summary>
        /// Yields the two virtual folders ("My Drive" and "Computers") that serve as the
        /// logical starting points for navigation.
        /// </summary>
        private IEnumerable<FileEntryBase> GetStartingPoints()
        {
            // Each entry is flagged both as a folder type and as a directory, so navigation treats
            // it as openable.
            yield return new FileEntry(Account.ID){ ID = f.bt(-1446586472), Name = Loc.Get(f.bt(-1446586726)), Type = StorageEntryType.Folder, IsDirectory = true };
            yield return new FileEntry(Account.ID){ ID = f.bt(-1446586483), Name = Loc.Get(f.bt(-1446586745)), Type = StorageEntryType.Folder, IsDirectory = true };
        }
    }
}
