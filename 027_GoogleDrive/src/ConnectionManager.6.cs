/*
 * Supplies the fixed top-level folders of a Google Drive account as a lazily yielded sequence of
 * two directory entries, the drive root and the trash. Both are bound to the current account's ID
 * and get localized display names. The path argument is never read, so every call yields the same
 * pair.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
 
using System;
using System.Collections.Generic;
using System.Security;
 
namespace GoogleDrive
{
    // ---------------------------------------------------------------
    // Connection Manager
    // ---------------------------------------------------------------
    public class ConnectionManager : ConnectionManagerBase
    {
        #region Google Drive Root Folder
 
        /// <summary>
        /// Get root folders for GoogleDrive
        /// </summary>
        /// <param name="path">The path for retrieval</param>
        /// <returns>The root folders as FileEntryBase</returns>
        public override IEnumerable<FileEntryBase> GetRootFolders(string path)
        {
            // Yielded first, so callers listing the roots see this entry before the trash.
            yield return new FileEntry(Account.ID)
            {
                ID = "root",
                Name = Loc.Get("l0020"),
                Type = StorageEntryType.GoogleDrive,
                IsDirectory = true
            };
            // Marked as a directory so it can be browsed like an ordinary folder.
            yield return new FileEntry(Account.ID)
            {
                ID = "trashed",
                Name = Loc.Get("l0021"),
                Type = StorageEntryType.GoogleDrive,
                IsDirectory = true
            };

            // Enumeration ends here after exactly two entries.
            yield break;
        }

        #endregion
    }
}
