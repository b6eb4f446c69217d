using System;
using DalmeLio.Core.Models;

namespace WebDav
{
    /// <summary>
    /// A file or folder of a WebDAV server. The ID is the address the server reports for it (its
    /// escaped path, which the client resolves against the server); FullName is the same path
    /// unescaped.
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

        internal FileEntry(int accountId, FeedEntry entry) : base(accountId)
        {
            ID = entry.GetHref();
            Name = entry.GetDisplayName();
            IsDirectory = entry.GetIsCollection();
            Type = IsDirectory ? StorageEntryType.Directory : StorageEntryType.File;
            Size = entry.GetSize() ?? 0;
            LastModification = entry.GetLastModified();
            CreatedTime = entry.GetCreated();
            FullName = ToPath(ID);
        }

        /// <summary>
        /// The unescaped path of an address: "http://h/a%20b/" and "/a%20b" both give "/a b".
        /// </summary>
        internal static string ToPath(string address)
        {
            var path = Uri.TryCreate(address, UriKind.Absolute, out var uri) ? uri.AbsolutePath : address ?? string.Empty;
            path = Uri.UnescapeDataString(path).TrimEnd('/');
            return path.Length == 0 ? "/" : path;
        }
    }
}
