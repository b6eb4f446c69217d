/*
 * Exposes a network share as a storage account whose item IDs are full Windows paths, with the
 * account's address as the root. File-system work is wrapped in a UserImpersonation scope built
 * from the account's username, domain and password. Listing, lookups, copies and new folders turn
 * FileInfo and DirectoryInfo objects into FileEntry values through LocalStorageApiHelper, so IDs,
 * names and sizes come from disk. Move and Rename write the new path back into the item's ID. The
 * delete mode and hidden-file listing come from NasSettings, fetched once and then cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Localization;
using Microsoft.VisualBasic.FileIO;
using NAS.Settings;

namespace NAS
{
    public class Api : ApiBase, IPasswordAuthorization
    {
        private NasSettings _settings;

        public Api(AccountBase acc)
            : base(acc)
        {
        }

        /// <summary>
        /// The share address is the root folder's ID, and ResolvePath builds each resolved path on
        /// top of it.
        /// </summary>
        protected override string GetRootDirectoryId()
        {
            return Acc.Address;
        }

        private Account Acc
        {
            get { return (Account)ServiceAccount; }
        }

        private NasSettings Settings
        {
            // Fetched from SettingsService on first use and kept for the life of this Api; a null
            // result is fetched again on the next read.
            get { return _settings ?? (_settings = SettingsService.GetSettings<NasSettings>()); }
        }

        /// <summary>
        /// Copy and move are offered both within one account and across accounts.
        /// </summary>
        public override TransferSupport CopySupport { get { return TransferSupport.SameAccount | TransferSupport.DifferentAccount; } }
        public override TransferSupport MoveSupport { get { return TransferSupport.SameAccount | TransferSupport.DifferentAccount; } }

        public override bool ThumbnailsSupport { get { return false; } }

        public override bool SupportsPathResolve { get { return true; } }

        public override async Task<FileEntryBase> Copy(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            using (var ui = new UserImpersonation(Acc.Username, Acc.Domain, Acc.Password))
            {
                // The target is the destination folder's path plus the new name, or the source's
                // own name when name is null.
                string destPath = Path.Combine(destinationFolder.ID, name ?? item.Name);
                if (item.IsDirectory)
                {
                    // Folders are copied recursively, and the returned entry is read back from the
                    // new location on disk.
                    await Task.Run(() => DirectoryCopy(item.ID, destPath, true));
                    return LocalStorageApiHelper.ToFileEntry(new DirectoryInfo(destPath), ServiceAccount.ID);
                }
                // Overwrite is false, so an existing file at the target makes File.Copy throw.
                await Task.Run(() => File.Copy(item.ID, destPath, false));
                return LocalStorageApiHelper.ToFileEntry(new FileInfo(destPath), ServiceAccount.ID);
            }
        }

        /// <summary>
        /// Recreates sourceDirName at destDirName: it creates the target folder if needed, copies
        /// each file without overwriting, then recurses into each subfolder when copySubDirs is
        /// true. An existing target folder is reused, but a file already there with the same name
        /// stops the copy with an exception, and files copied before it stay in place.
        /// </summary>
        private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("SourceDirectoryDoesNotExist" + sourceDirName);
            }

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string path = Path.Combine(destDirName, file.Name);
                file.CopyTo(path, false);
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string path = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, path, copySubDirs);
                }
            }
        }

        public override async Task<FileEntryBase> CreateDirectory(string name, FileEntryBase parent)
        {
            using (var ui = new UserImpersonation(Acc.Username, Acc.Domain, Acc.Password))
            {
                var folder = CommonHelper.PathCombine(parent.ID, name);
                // Directory.CreateDirectory returns the existing folder when one is already there,
                // so an entry is built in either case.
                return await Task.Run(() => LocalStorageApiHelper.ToFileEntry(Directory.CreateDirectory(folder), ServiceAccount.ID));
            }
        }

        /// <summary>
        /// Lists folders first, then files, skipping entries with the Hidden attribute unless
        /// ShowHiddenFiles is on. The work runs on the caller's thread, and a completed task is
        /// returned.
        /// </summary>
        public override Task<List<FileEntryBase>> GetFolderContent(FileEntryBase folder)
        {
            bool showHidden = Settings.ShowHiddenFiles;
            using (var ui = new UserImpersonation(Acc.Username, Acc.Domain, Acc.Password))
            {
                List<FileEntryBase> res = new List<FileEntryBase>();
                // An UnauthorizedAccessException ends the listing without an error: if reading
                // subfolders is denied the result is empty, and if only reading files is denied
                // the folders already added are kept.
                try
                {
                    DirectoryInfo di = new DirectoryInfo(folder.ID);
                    res.AddRange(
                        di.GetDirectories()
                            .Where(dir => showHidden || (dir.Attributes & FileAttributes.Hidden) == 0)
                            .Select(dir => dir.ToFileEntry(ServiceAccount.ID)));
                    res.AddRange(
                        di.GetFiles()
                            .Where(file => showHidden || (file.Attributes & FileAttributes.Hidden) == 0)
                            .Select(file => file.ToFileEntry(ServiceAccount.ID)));
                }
                catch (UnauthorizedAccessException)
                {
                }
                return Task.FromResult<List<FileEntryBase>>(res);
            }
        }

        protected override Task<FileEntryBase> GetItem(string id)
        {
            // Yields null when the path names neither a folder nor a file.
            return Task.FromResult<FileEntryBase>(ToRemoteFileSystemEntry(id));
        }

        public override Task<FileEntryBase> ResolvePath(string fullName)
        {
            var path = CommonHelper.ConvertUnixPathToWindowsPath(fullName);
            var id = Path.Combine(GetRootDirectoryId(), path);
            return GetItem(id);
        }

        public override Task<StorageQuota> GetQuota(FileEntryBase folder)
        {
            return Task.FromResult(new StorageQuota(true));
        }

        public override Task Move(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            return Task.Run(() =>
            {
                using (var ui = new UserImpersonation(Acc.Username, Acc.Domain, Acc.Password))
                {
                    // As in Copy, a null name keeps the item's current name.
                    var target = Path.Combine(destinationFolder.ID, name ?? item.Name);
                    File.Move(item.ID, target);
                    // Updated only after File.Move returns, so later calls on this item use the
                    // new path; if the move throws, the ID stays unchanged.
                    item.ID = target;
                }
            });
        }

        public override Task Remove(FileEntryBase item)
        {
            // The recycle-bin choice is read when Remove is called, before the task starts. With
            // UICancelOption.ThrowException, cancelling a dialog that is shown makes the delete
            // throw OperationCanceledException.
            RecycleOption opt = Settings.DeleteToRecycleBin
                ? RecycleOption.SendToRecycleBin
                : RecycleOption.DeletePermanently;
            return Task.Run(() =>
            {
                using (var ui = new UserImpersonation(Acc.Username, Acc.Domain, Acc.Password))
                {
                    if (item.IsDirectory)
                    {
                        FileSystem.DeleteDirectory(item.ID, UIOption.OnlyErrorDialogs, opt,
                            UICancelOption.ThrowException);
                    }
                    else
                    {
                        FileSystem.DeleteFile(item.ID, UIOption.OnlyErrorDialogs, opt,
                            UICancelOption.ThrowException);
                    }
                }
            });
        }

        public override Task Rename(FileEntryBase item, string name)
        {
            return Task.Run(() =>
            {
                using (var ui = new UserImpersonation(Acc.Username, Acc.Domain, Acc.Password))
                {
                    string path1 = item.ID;
                    // The new name is placed in the item's current parent folder, so the item
                    // stays where it is.
                    string path2 = CommonHelper.PathCombine(Directory.GetParent(path1).FullName, name);

                    Directory.Move(path1, path2);
                    // Set only after the move succeeds, so a failed rename leaves the old path in
                    // place.
                    item.ID = path2;
                }
            });
        }

        /// <summary>
        /// Checks for a folder first, then a file. Returns null when neither exists or when the
        /// impersonated user cannot see the path, because Exists returns false on access errors.
        /// </summary>
        public FileEntry ToRemoteFileSystemEntry(string path)
        {
            using (var ui = new UserImpersonation(Acc.Username, Acc.Domain, Acc.Password))
            {
                if (Directory.Exists(path))
                {
                    return WithNameOnDisk(new DirectoryInfo(path).ToFileEntry(ServiceAccount.ID), path);
                }
                if (File.Exists(path))
                {
                    return WithNameOnDisk(new FileInfo(path).ToFileEntry(ServiceAccount.ID), path);
                }
                return null;
            }
        }

        /// <summary>
        /// Keeps the Name from the Info object unless CommonHelper.GetNameOnDisk returns a
        /// non-empty name for the path, which then replaces it.
        /// </summary>
        private static FileEntry WithNameOnDisk(FileEntry entry, string path)
        {
            if (entry == null)
            {
                return null;
            }
            string nameOnDisk = CommonHelper.GetNameOnDisk(path);
            if (!string.IsNullOrEmpty(nameOnDisk))
            {
                entry.Name = nameOnDisk;
            }
            return entry;
        }

        /// <summary>
        /// Checks the address before any network access: it must be non-blank, contain no invalid
        /// path characters and start with two backslashes. So \\nas\share passes, while nas\share
        /// or C:\data throws an IncorrectInputFormat UiException directly rather than through the
        /// returned task.
        /// </summary>
        public Task TestConnection()
        {
            if (string.IsNullOrWhiteSpace(Acc.Address) ||
                Acc.Address.IndexOfAny(Path.GetInvalidPathChars()) >= 0 ||
                !Acc.Address.StartsWith(@"\\"))
            {
                throw new UiException(Loc.Get("IncorrectInputFormat"));
            }
            return Task.Run(() =>
            {
                using (var ui = new UserImpersonation(Acc.Username, Acc.Domain, Acc.Password))
                {
                    // The result is discarded; the call is made only so that any exception it
                    // raises fails the returned task.
                    Directory.EnumerateFileSystemEntries(Acc.Address);
                }
            });
        }
    }
}
