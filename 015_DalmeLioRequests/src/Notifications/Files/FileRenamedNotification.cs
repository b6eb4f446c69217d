using MediatR;
using DalmeLio.Core.Models;

namespace DalmeLio.Requests.Notifications.Files
{
    /// <summary>
    /// Pushed after a file or folder was renamed. File already carries the new name; OldGlobalId is
    /// its GlobalId from before the rename.
    /// </summary>
    public class FileRenamedNotification : INotification
    {
        public FileEntryBase File { get; set; }

        public string NewName { get; set; }

        public string OldGlobalId { get; set; }
    }
}
