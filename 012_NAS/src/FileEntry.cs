/*
 * Serializable storage entry for NAS items; its only public constructor takes an account id.
 */
using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Misc;

namespace NAS
{
    [Serializable]
    public class FileEntry : FileEntryBase
    {
        private FileEntry()
        {
        }

        public FileEntry(int accountId) : base(accountId)
        {
        }
    }
}
