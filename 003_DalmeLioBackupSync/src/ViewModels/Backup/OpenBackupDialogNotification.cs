using DalmeLio.Browser.Browser;
using MediatR;

namespace DalmeLio.BackupSync.ViewModels.Backup
{
    /// <summary>
    /// Pushed after the backup wizard started from a browser saved a new backup: the browser's
    /// home item (or the main window) opens the backup list. BackupToSelectId names the new backup.
    /// </summary>
    public class OpenBackupDialogNotification : INotification
    {
        public string BackupToSelectId { get; set; }

        public BrowserViewModel BrowserVm { get; set; }
    }
}
