using System;
using System.IO;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;

namespace LocalPC
{
    /// <summary>
    /// Maps local paths to the account's "/"-separated paths and back, and FileInfo, DirectoryInfo
    /// and DriveInfo to entries whose ID is the full local path.
    /// <para>
    /// On Windows the account's root "/" is the computer: "C:\dir\file" is "/C:/dir/file" and
    /// "\\srv\share" is "//srv/share" (CommonHelper.ConvertWindowsPathToUnixPath). Elsewhere the
    /// local paths are already in that form and the root is the file system's "/".
    /// </para>
    /// </summary>
    public static class LocalStorageApiHelper
    {
        private const string RootFullName = "/";

        private static bool IsWindows => OperatingSystem.IsWindows();

        /// <summary>
        /// The local path the account's root stands for: "/" where the file system has one root,
        /// null on Windows, whose root is the list of drives.
        /// </summary>
        public static string RootLocalPath => IsWindows ? null : "/";

        /// <summary>
        /// A local path ("C:\a\b", "/tmp/a") or an account path ("/C:/a/b", "/tmp/a") as the full
        /// local path; a path below no root is taken below the account's root. Null for the
        /// account's root on Windows, or for a path that names no place on this computer.
        /// </summary>
        public static string ToLocalPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return RootLocalPath;
            }

            if (!IsWindows)
            {
                if (!path.StartsWith("/", StringComparison.Ordinal))
                {
                    path = "/" + path;
                }
                var trimmed = path.TrimEnd('/');
                return trimmed.Length == 0 ? "/" : Path.GetFullPath(trimmed);
            }

            if (path.Trim('/', '\\').Length == 0)
            {
                return null;
            }

            // "/C:/a" and "//srv/share" are account paths; "C:\a" and "C:/a" are local ones.
            var windowsPath = path.StartsWith("/", StringComparison.Ordinal)
                ? path.ConvertUnixPathToWindowsPath()
                : path.Replace('/', '\\');
            if (!Path.IsPathFullyQualified(windowsPath))
            {
                return null;
            }

            windowsPath = Path.GetFullPath(windowsPath);
            // A drive root keeps its separator ("C:\"); any other path loses a trailing one.
            var root = Path.GetPathRoot(windowsPath);
            return windowsPath.Length > root.Length ? windowsPath.TrimEnd('\\') : windowsPath;
        }

        /// <summary>
        /// The account path (FullName) of a full local path.
        /// </summary>
        public static string ToFullName(string localPath)
        {
            if (string.IsNullOrEmpty(localPath))
            {
                return RootFullName;
            }

            var fullName = IsWindows ? localPath.ConvertWindowsPathToUnixPath() : localPath;
            var trimmed = fullName.TrimEnd('/');
            return trimmed.Length == 0 ? RootFullName : trimmed;
        }

        public static FileEntry ToFileEntry(this FileInfo info, int accountId)
        {
            return new FileEntry(accountId)
            {
                ID = info.FullName,
                Name = info.Name,
                FullName = ToFullName(info.FullName),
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
            var localPath = ToLocalPath(info.FullName) ?? info.FullName;
            return new FileEntry(accountId)
            {
                ID = localPath,
                Name = info.Name.Trim('\\', '/'),
                FullName = ToFullName(localPath),
                LastModification = info.LastWriteTime,
                CreatedTime = info.CreationTime,
                Type = StorageEntryType.Folder,
                IsDirectory = true,
            };
        }

        /// <summary>
        /// A drive of the computer, as listed at the account's root on Windows: "C:\" is named
        /// "C:" and has the path "/C:".
        /// </summary>
        public static FileEntry ToFileEntry(this DriveInfo drive, int accountId)
        {
            var root = drive.RootDirectory.FullName;
            return new FileEntry(accountId)
            {
                ID = root,
                Name = root.TrimEnd('\\', '/'),
                FullName = ToFullName(root),
                Type = StorageEntryType.Drive,
                IsDirectory = true,
            };
        }
    }
}
