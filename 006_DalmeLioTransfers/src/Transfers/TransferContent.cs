using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Models;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// The items of a transfer, as a list of collections: the root collection holds the items the
    /// transfer was started with and goes into the destination folder; every folder that is
    /// processed adds a collection with its content, which goes into the folder created for it.
    /// Collections are processed in the order they were added, so a folder's content always comes
    /// after the folder itself.
    /// </summary>
    public class TransferContent
    {
        private readonly Transfer _transfer;
        private readonly List<FileEntryBase> _originalItems;
        private readonly List<TransferCollection> _collections = new List<TransferCollection>();
        private readonly Dictionary<string, TransferCollection> _byPath = new Dictionary<string, TransferCollection>(StringComparer.Ordinal);
        private readonly object _sync = new object();

        internal TransferContent(Transfer transfer, List<FileEntryBase> originalItems, List<TransferFile> rootItems, FileEntryBase destinationFolder)
        {
            _transfer = transfer;
            _originalItems = originalItems;
            Root = new TransferCollection(GetParentPath(originalItems.FirstOrDefault()?.FullName), rootItems);
            Root.SetDestinationFolder(destinationFolder);
            _collections.Add(Root);
        }

        /// <summary>
        /// The items the transfer was started with.
        /// </summary>
        public TransferCollection Root { get; }

        /// <summary>
        /// The single item the transfer was started with, or null when it was started with several.
        /// </summary>
        public FileEntryBase Item => _originalItems.Count == 1 ? _originalItems[0] : null;

        /// <summary>
        /// The collections added so far, in processing order.
        /// </summary>
        public IReadOnlyList<TransferCollection> Collections
        {
            get
            {
                lock (_sync)
                    return _collections.ToList();
            }
        }

        internal int CollectionCount
        {
            get
            {
                lock (_sync)
                    return _collections.Count;
            }
        }

        internal TransferCollection CollectionAt(int index)
        {
            lock (_sync)
                return _collections[index];
        }

        /// <summary>
        /// Every item of every collection.
        /// </summary>
        public IEnumerable<TransferFile> AllItems
        {
            get
            {
                lock (_sync)
                    return _collections.SelectMany(c => c.Items).ToList();
            }
        }

        /// <summary>
        /// The entries the transfer was started with, as the caller passed them.
        /// </summary>
        public List<FileEntryBase> GetSourceRootItems()
        {
            return _originalItems.ToList();
        }

        /// <summary>
        /// What the root items became at the destination; items without a result are left out.
        /// </summary>
        public List<FileEntryBase> GetResultRootItems()
        {
            return _transfer.GetResults();
        }

        /// <summary>
        /// The collection holding the content of the source folder at <paramref name="path"/>, or
        /// null when it was not added.
        /// </summary>
        public TransferCollection GetCollection(string path)
        {
            if (path == null)
                return null;
            lock (_sync)
                return _byPath.TryGetValue(path, out var collection) ? collection : null;
        }

        /// <summary>
        /// Adds the content of the source folder at <paramref name="path"/> after everything added
        /// so far. Adding a path twice returns the first collection. Its destination folder is set
        /// once the folder exists at the destination.
        /// </summary>
        public Task<TransferCollection> AddCollection(string path, List<FileEntryBase> files)
        {
            lock (_sync)
            {
                if (path != null && _byPath.TryGetValue(path, out var existing))
                    return Task.FromResult(existing);
            }

            var items = _transfer.WrapFolderContent(path, files ?? new List<FileEntryBase>());
            lock (_sync)
            {
                if (path != null && _byPath.TryGetValue(path, out var existing))
                    return Task.FromResult(existing);
                var collection = new TransferCollection(path, items);
                _collections.Add(collection);
                if (path != null)
                    _byPath[path] = collection;
                return Task.FromResult(collection);
            }
        }

        internal static string GetParentPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            var trimmed = path.TrimEnd('/', '\\');
            var index = Math.Max(trimmed.LastIndexOf('/'), trimmed.LastIndexOf('\\'));
            if (index < 0)
                return string.Empty;
            return index == 0 ? trimmed.Substring(0, 1) : trimmed.Substring(0, index);
        }
    }
}
