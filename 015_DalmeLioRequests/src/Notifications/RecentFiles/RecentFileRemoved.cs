using MediatR;
using DalmeLio.Models.RecentFiles;

namespace DalmeLio.Requests.Notifications.RecentFiles
{
    /// <summary>
    /// Pushed after one recent-file entry was removed. Path is the full name of its file.
    /// </summary>
    public class RecentFileRemoved : INotification
    {
        public string Id { get; set; }

        public string Path { get; set; }

        public RecentFileItem Item { get; set; }
    }
}
