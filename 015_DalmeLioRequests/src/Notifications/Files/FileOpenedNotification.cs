using MediatR;
using DalmeLio.Core.Models;
using DalmeLio.Models.Misc;

namespace DalmeLio.Requests.Notifications.Files
{
    /// <summary>
    /// Pushed when an app opened a file; the file is then listed in the recent files.
    /// </summary>
    public class FileOpenedNotification : INotification
    {
        public FileEntryBase File { get; set; }

        /// <summary>
        /// The folder the file was opened from.
        /// </summary>
        public FileEntryBase SourceFolder { get; set; }

        /// <summary>
        /// The app the file was opened with.
        /// </summary>
        public FileOpenAppInfo AppInfo { get; set; }
    }
}
