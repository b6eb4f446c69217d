/*
 * Supplies the connection's root listing: one directory entry for the account, with the fixed root
 * ID, a localized name and the Root storage type.
 */
using DalmeLio.Core;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using RalroRel;
using OneDrive.HttpAgent;
using OneDrive.Models;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace OneDrive
{
    public partial class ConnectionManager : ConnectionManagerBase
    {
        private IEnumerable<FileEntryBase> RootEntries
        {
            get
            {
                // Because this is a yield iterator, a new entry object is built on every
                // enumeration.
                yield return new FileEntry(this.Account.ID)
                {
                    ID = ApiStrings.RootId,
                    Name = Loc.Get(ApiStrings.RootNameKey),
                    Type = DalmeLio.Core.Models.StorageEntryType.Root,
                    IsDirectory = true
                };
            }
        }
    }
}
