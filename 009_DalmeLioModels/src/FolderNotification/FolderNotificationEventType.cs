using System;

namespace DalmeLio.Models.FolderNotification
{
    /// <summary>
    /// Kinds of change a folder watch reports. A flag set: WatchedEvents holds every kind the user
    /// wants, a FolderNotificationChange holds exactly one.
    /// </summary>
    [Flags]
    public enum FolderNotificationEventType
    {
        None = 0,
        Created = 1,
        Deleted = 2,
        Modified = 4,
        // Other names callers use for the same flags.
        Create = Created,
        CreatedFile = Created,
        ItemAdded = Created,
        Delete = Deleted,
        DeletedFile = Deleted,
        ItemRemoved = Deleted,
        Modify = Modified,
        ModifiedFile = Modified,
        ItemModified = Modified
    }
}
