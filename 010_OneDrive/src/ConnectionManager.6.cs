/*
 * Builds the OneDrive root listing as a single directory entry tied to the current account,
 * labelled with the localized "OneDrive" name.
 */
using Conn = DalmeLio.Core;
using Defaults = DalmeLio.Defaults;
using Diag = DalmeLio.Dialogs;
using Loc = DalmeLio.Core.Localization.Loc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DalmeLio.Browser;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Security;
using DalmeLio.Transfers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OneDrive {
    public class ConnectionManager : ConnectionManagerBase {
        /// <summary>
        /// Iterator method, so the entry is created on each enumeration rather than stored.
        /// </summary>
        private IEnumerable<FileEntryBase> getRoot() {
            // Type and IsDirectory are both set, so code checking either field treats it as a
            // directory.
            yield return new FileEntry(this.Account.ID) { ID = "0", Name = Loc.Get("OneDrive"), Type = StorageEntryType.Directory, IsDirectory = true };
        }
    }
}
