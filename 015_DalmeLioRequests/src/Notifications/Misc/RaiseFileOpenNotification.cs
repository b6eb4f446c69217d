using MediatR;
using DalmeLio.Core.Models;

namespace DalmeLio.Requests.Notifications.Misc
{
    /// <summary>
    /// Asks the main window to open File with its app.
    /// </summary>
    public class RaiseFileOpenNotification : INotification
    {
        public FileEntryBase File { get; set; }
    }
}
