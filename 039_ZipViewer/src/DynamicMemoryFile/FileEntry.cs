using System.Collections.Generic;
using DalmeLio.Core.Models;

namespace DynamicMemoryFile
{
    /// <summary>
    /// An entry of an in-memory tree; a folder lists its entries in Children.
    /// </summary>
    public class FileEntry : FileEntryBase
    {
        public List<FileEntry> Children { get; set; } = new List<FileEntry>();
    }
}
