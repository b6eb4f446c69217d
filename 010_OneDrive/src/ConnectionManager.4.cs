/*
 * Supplies the fixed top-level listing for an account: a single directory entry whose ID is the
 * root constant and whose name is localized.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using DalmeLio.Dialogs.MainDialogs;
using System.Collections.Generic;
using NV.MVVM;
using NeatView;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Commands;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Data;
using DalmeLio.Core.Profile;
using DalmeLio.Transfers;
using DalmeLio.Browser;

namespace OneDrive
{
    public class ConnectionManager : ConnectionManagerBase
    {
        /// <summary>
        /// Iterator method, so the entry is built only when a caller enumerates, and each
        /// enumeration creates a new FileEntry.
        /// </summary>
        IEnumerable<FileEntryBase> GetRootChildren()
        {
            // The localization key is the member name from nameof, not the constant's value.
            yield return new FileEntry(Account.ID) { ID = Constants.Root, Name = Loc.Get(nameof(Constants.Root)), Type = StorageEntryType.Dir, IsDirectory = true };
        }
    }
}
