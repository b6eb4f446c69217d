/*
 * Yields a fixed listing of two directory entries for the connection's account, built fresh each
 * time it is enumerated.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Configuration;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;

namespace GoogleDrive
{
    public class ConnectionManager : ConnectionManagerBase
    {
        /// <summary>
        /// Being an iterator, nothing runs until enumeration, so Account.ID is read then; each
        /// enumeration creates new FileEntry objects in the same order.
        /// </summary>
        private IEnumerable<FileEntryBase> GetFilesAndDirs()
        {
            // The ID is a fixed key and the Name is the localized text for that key.
            yield return new FileEntry(this.Account.ID)
            {
                ID = "new-folder",
                Name = DalmeLio.Core.Localization.Loc.Get("new-folder"),
                Type = StorageEntryType.Directory,
                IsDirectory = true,
            };
            yield return new FileEntry(this.Account.ID)
            {
                ID = "alerts",
                Name = DalmeLio.Core.Localization.Loc.Get("alerts"),
                Type = StorageEntryType.Directory,
                IsDirectory = true,
            };
        }
    }
}
