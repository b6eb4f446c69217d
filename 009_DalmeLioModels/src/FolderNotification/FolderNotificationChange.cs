/*
 * Describes one detected change to a folder entry, as listed in a FolderNotificationRun's Changes.
 */
namespace DalmeLio.Models.FolderNotification
{
    public class FolderNotificationChange
    {
        public FolderNotificationEventType EventType { get; set; }

        public string EntryName { get; set; }

        public bool IsDirectory { get; set; }

        public string Detail { get; set; }
    }
}
