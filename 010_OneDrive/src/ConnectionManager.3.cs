/*
 * Supplies the starting listing for this storage: a single root folder entry of drive type, tied
 * to the current account and shown under a localized name.
 */
using DalmeLio.Core;
using DalmeLio.Core.Base;
using DalmeLio.Core.Features;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Windows.Threading;

namespace OneDrive
{
    public class ConnectionManager : ConnectionManagerBase
    {
        public override IEnumerable<FileEntryBase> Init()
        {
            // As an iterator, this builds nothing until the caller enumerates it, and each
            // enumeration creates a new entry whose ID is the literal "root".
            yield return new FileEntry(Account.ID)
            {
                ID = "root",
                Name = Loc.Get("strOnlineStorage"),
                Type = StorageEntryType.Drive,
                IsDirectory = true
            };
        }
    }
}
