using System;
using DalmeLio.Core.Models;

namespace SeaFile
{
    /// <summary>
    /// A Seafile library, folder or file. Its ID is "repoId|path": the library's ID and the path
    /// in it ("/" for the library itself).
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
    }
}
