using System.Collections.Generic;
using DalmeLio.Core.Models;
using System.Linq;

namespace DalmeLio.Transfers.Transfers
{
    public class TransferCollection
    {
        private readonly string _path;
        /// <summary>
        /// Stays null until SetDestinationFolder is called.
        /// </summary>
        private FileEntryBase _destinationFolder;
        private readonly List<TransferFile> _items;

        public TransferCollection(string path, List<TransferFile> items)
        {
            // The caller's list is kept by reference, so adding, removing or marking items there
            // changes what this collection reports.
            _items = items;
            _path = path;
        }

        /// <summary> Gets the path the collection represents </summary>
        public string Path => _path;

        /// <summary> Gets the destination folder for the transfer </summary>
        public FileEntryBase DestinationFolder => _destinationFolder;

        private void SetDestinationFolderInternal(FileEntryBase folder)
        {
            _destinationFolder = folder;
        }

        /// <summary> Gets the child files</summary>
        public List<TransferFile> Items => _items;

        /// <summary>
        /// Enumerator over all (and only) undone children
        /// </summary>
        /// <returns>Enumerator over <see cref="TransferFile"/> instances</returns>
        public IEnumerable<TransferFile> GetPendingItems()
        {
            // Where is lazy, so each item's Done is read when the caller enumerates, not when this
            // method is called.
            return Items.Where(x => !x.Done);
        }

        /// <summary>
        /// Checks if collection has unfinished items
        /// </summary>
        public bool IsUnfinished()
        {
            // Stops at the first unfinished item and returns false for an empty list.
            return Items.Any(x => !x.Done);
        }


        public void SetDestinationFolder(FileEntryBase folder)
        {
            SetDestinationFolderInternal(folder);
        }

        public override string ToString()
        {
            // Returns null if the collection was built with a null path.
            return Path;
        }
    }
}
