using System;
using DalmeLio.Core.Models;

namespace Box
{
    /// <summary>
    /// A Box file or folder; its ID is the item's ID.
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

        /// <summary>ID of the folder the item is in, as the API reported it.</summary>
        public string ParentId { get; set; }
    }
}
