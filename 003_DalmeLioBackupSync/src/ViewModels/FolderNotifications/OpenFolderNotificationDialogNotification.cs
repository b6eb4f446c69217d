using DalmeLio.Browser.Browser;
using MediatR;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications
{
    /// <summary>
    /// Pushed after the folder notification wizard started from a browser saved a new watcher:
    /// that browser's home item opens the folder notification list.
    /// </summary>
    public class OpenFolderNotificationDialogNotification : INotification
    {
        public string FolderNotificationToSelectId { get; set; }

        public BrowserViewModel BrowserVm { get; set; }
    }
}
