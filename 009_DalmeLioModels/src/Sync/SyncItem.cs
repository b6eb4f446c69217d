/*
 * Pairs one source folder and its parent with a target folder and its parent, plus an id and the
 * time added.
 */
using System;
using DalmeLio.Core.Models;

namespace DalmeLio.Models.Sync
{
    [Serializable]
    public class SyncItem
    {
        public string Id { get; set; }

        public DateTime Added { get; set; }

        public FileEntryBase SourceParentFolder { get; set; }

        public FileEntryBase SourceFolder { get; set; }

        public FileEntryBase TargetParentFolder { get; set; }

        public FileEntryBase TargetFolder { get; set; }
    }
}
