/*
 * Supplies three fixed virtual top-level folders for the current account: Shared with me, starred
 * items and trash. Each is a directory entry whose ID is the name of an EntryType value.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Exceptions;
using DalmeLio.Core.Interfaces;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Core.Utilities;
using GoogleDrive;
using GoogleDrive.Helpers;
using GoogleDrive.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace GoogleDrive
{
    public class ConnectionManager : ConnectionManagerBase
    {
        /// <summary>
        /// The entries are built lazily by the iterator on every enumeration, so Account.ID is read
        /// at that moment and each pass yields new objects.
        /// </summary>
        IEnumerable<FileEntryBase> GetDefaultRootFolders
        {
            get
            {
                // Only this entry gets a readable display name.
                yield return new FileEntry(Account.ID)
                {
                    ID = $"{EntryType.SharedWithMe}",
                    Name = "Shared with me",
                    Type = StorageEntryType.Directory,
                    IsDirectory = true,
                };

                // Here and for trash, Name reuses the enum name, so Name equals ID.
                yield return new FileEntry(Account.ID)
                {
                    ID = $"{EntryType.StarredItems}",
                    Name = $"{EntryType.StarredItems}",
                    Type = StorageEntryType.Directory,
                    IsDirectory = true,
                };
                yield return new FileEntry(Account.ID)
                {
                    ID = $"{EntryType.MyTrash}",
                    Name = $"{EntryType.MyTrash}",
                    Type = StorageEntryType.Directory,
                    IsDirectory = true,
                };
            }
        }
    }
}
