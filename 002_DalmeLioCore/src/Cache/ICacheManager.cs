using System.Collections.Generic;
using DalmeLio.Core.Models;

namespace DalmeLio.Core.Cache
{
    /// <summary>
    /// Per-account cache of remote folder listings, kept up to date by the connection manager.
    /// </summary>
    public interface ICacheManager
    {
        void Add(FileEntryBase parent, FileEntryBase source);

        IEnumerable<FileEntryBase> GetContent(FileEntryBase folder);

        /// <summary>
        /// The cached listing of a folder, or null when it is not cached.
        /// </summary>
        List<FileEntryBase> GetFolderContent(FileEntryBase folder);

        void SetFolderContent(FileEntryBase folder, List<FileEntryBase> content);

        FileEntryBase GetItemByPath(string path, bool loadChildren);

        IEnumerable<FileEntryBase> GetSubFolders(FileEntryBase parent);

        bool HasContent(FileEntryBase parent);

        bool HasSubFolders(FileEntryBase parent);

        bool IsContentRecentlyUpdated(FileEntryBase folder);

        void Copy(string destinationPath, FileEntryBase item);

        void CreateDirectory(string path, FileEntryBase directory);

        void Remove(string itemId);

        void Rename(FileEntryBase item, string newFullName);

        void ResetCache();
    }
}
