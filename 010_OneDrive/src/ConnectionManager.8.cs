/*
 * Supplies the root listing as a single directory entry named Root, built for the current account,
 * with the fixed ID "/special/approot".
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Enums;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Base;
using System;
using System.Collections.Generic;
using RalroRel.Helpers;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Policy;


namespace OneDrive
{
    public class ConnectionManager : ConnectionManagerBase
    {
        public override IEnumerable<FileEntryBase> RootDirectoryList()
        {
            // Being an iterator, each enumeration builds a new FileEntry, so callers never share
            // one instance.
            yield return new FileEntry(Account.ID)
            {
                ID = "/special/approot",
                Name = "Root",

                Type = StorageEntryType.Directory,
                IsDirectory = true
            };
        }
    }
}
