using System;
using DalmeLio.Core.Models;

namespace LocalPC
{
    /// <summary>
    /// A file, folder or drive of the local computer; its ID is the full local path.
    /// Serializable so entries can be stored; the private constructor is there for deserialization.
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
