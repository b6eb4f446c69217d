using MediatR;

namespace DalmeLio.Requests.Notifications.RecentFiles
{
    /// <summary>
    /// Pushed after every recent-file entry was removed at once.
    /// </summary>
    public class RecentFilesRemoved : INotification
    {
    }
}
