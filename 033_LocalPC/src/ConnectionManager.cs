/*
 * Lists a local-machine connection's storage as one root directory entry, produced lazily through
 * an iterator override of the base connection manager.
 */
using System.Collections.Generic;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;

namespace LocalPC
{
    public partial class ConnectionManager : ConnectionManagerBase
    {
        protected override IEnumerable<FileEntryBase> GetFilesAndFolders(DalmeLio.Core.Models.GenericData.Account account, DirectoryEntry? multiThreadLoadDirectoryEntry)
        {
            // Yields exactly one entry, with matching ID and Name, marked both as the root type
            // and as a directory.
            yield return new FileEntry(Account.ID){
                ID = @"[DESKTOP]", Name = @"[DESKTOP]", Type = StorageEntryType.RootDirectory,IsDirectory = true
            };
        }
    }
}
