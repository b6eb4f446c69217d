/*
 * One entry of a folder listing, as kept in FolderNotificationItem.Snapshot: name, kind, size and
 * modification time.
 */
using System;

namespace DalmeLio.Models.FolderNotification
{
    public class FolderEntrySnapshot
    {
        public string Name { get; set; }

        public bool IsDirectory { get; set; }

        public long Size { get; set; }

        public DateTime? LastModification { get; set; }
    }
}
