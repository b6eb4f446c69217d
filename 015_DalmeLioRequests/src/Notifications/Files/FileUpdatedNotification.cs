using MediatR;
using DalmeLio.Core.Models;

namespace DalmeLio.Requests.Notifications.Files
{
    /// <summary>
    /// Pushed when an app saved a file back to its storage, which may have given it a new identity.
    /// </summary>
    public class FileUpdatedNotification : INotification
    {
        public FileEntryBase OldFile { get; set; }

        public FileEntryBase NewFile { get; set; }

        public FileEntryBase SourceFolder { get; set; }
    }
}
