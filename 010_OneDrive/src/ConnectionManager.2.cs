/*
 * Part of the OneDrive connection manager that yields a single fixed directory entry tied to the
 * current account.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Newtonsoft.Json;
using DalmeLio.Browser.Dialogs;
using DalmeLio.Core.Base;
using DalmeLio.Core.Browser;
using DalmeLio.Core.Models;
using DalmeLio.Core.Dialogs;
using DalmeLio.Core.Enums;
using DalmeLio.Core.Helpers;
using DalmeLio.Core.Localization;

namespace OneDrive
{
    /// <summary>
    /// OneDrive connection manager
    /// </summary>
    public class ConnectionManager : ConnectionManagerBase
    {
        #region Overrides
        
        /// <summary>
        /// Iterator method: nothing runs until the result is enumerated, and each enumeration
        /// builds a new entry.
        /// </summary>
        public IEnumerable<FileEntryBase> Overrider()
        {
            // Account.ID is read at enumeration time. The entry is marked as a directory through
            // both Type and IsDirectory.
            yield return new FileEntry(Account.ID)
            {
                ID = "converted",
                Name = Loc.Get("converted2"),
                Type = StorageEntryType.Dir,
                IsDirectory = true
            };
        }
        #endregion
    }
}
