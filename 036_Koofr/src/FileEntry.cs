using System;
using DalmeLio.Core.Models;

namespace Koofr
{
    /// <summary>
    /// A Koofr file or folder; its ID is its path in the mount ("/a/b.txt").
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
