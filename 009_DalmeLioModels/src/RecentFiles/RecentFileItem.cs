/*
 * Records one recently used file with its parent folder and the FileOpenAppInfo it is paired with,
 * plus an id and the time it was added.
 */
using System;
using DalmeLio.Core.Models;
using DalmeLio.Models.Misc;

namespace DalmeLio.Models.RecentFiles
{
    [Serializable]
    public class RecentFileItem
    {
        public string Id { get; set; }

        public DateTime Added { get; set; }

        public FileEntryBase ParentFolder { get; set; }
        public FileEntryBase File { get; set; }

        public FileOpenAppInfo App { get; set; }
    }
}
