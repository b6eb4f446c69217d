using System.Collections.Generic;
using MediatR;
using DalmeLio.Core.Models;

namespace DalmeLio.Requests.Notifications.Misc
{
    /// <summary>
    /// Asks the main window to open Folder in a browser tab, selecting ItemsToSelect once it is
    /// listed. OpenInBackground leaves the current tab in front; Source is the sender.
    /// </summary>
    public class RaiseFolderOpenNotification : INotification
    {
        public FileEntryBase Folder { get; set; }

        public List<FileEntryBase> ItemsToSelect { get; set; }

        public bool OpenInBackground { get; set; }

        public object Source { get; set; }
    }
}
