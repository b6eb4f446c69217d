/*
 * Extension methods that build FileEntry values from FileInfo and DirectoryInfo for a given
 * account id.
 */
using System.IO;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;

namespace NAS
{
    /// <summary>
    /// Maps FileInfo and DirectoryInfo to entries whose ID is the full path (FullName: the same path
    /// in "/" form, as the ConnectionManager gives it).
    /// </summary>
    public static class LocalStorageApiHelper
    {
        /// <summary>
        /// File entries carry Size and a DownloadUrl equal to the full path, and folder entries set
        /// neither.
        /// </summary>
        public static FileEntry ToFileEntry(this FileInfo info, int accountId)
        {
            return new FileEntry(accountId)
            {
                ID = info.FullName,
                FullName = info.FullName.ConvertWindowsPathToUnixPath(),
                Name = info.Name,
                LastModification = info.LastWriteTime,
                CreatedTime = info.CreationTime,
                Type = StorageEntryType.File,
                IsDirectory = false,
                DownloadUrl = info.FullName,
                Size = info.Length,
            };
        }

        public static FileEntry ToFileEntry(this DirectoryInfo info, int accountId)
        {
            // Trim removes leading and trailing backslashes from the name, so a Name of C:\
            // becomes C:.
            return new FileEntry(accountId)
            {
                ID = info.FullName,
                Name = info.Name.Trim(new[] { '\\' }),
                FullName = info.FullName.ConvertWindowsPathToUnixPath(),
                LastModification = info.LastWriteTime,
                CreatedTime = info.CreationTime,
                Type = StorageEntryType.Folder,
                IsDirectory = true,
            };
        }
    }
}
