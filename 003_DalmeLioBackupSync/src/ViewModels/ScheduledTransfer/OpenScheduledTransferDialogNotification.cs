using DalmeLio.Browser.Browser;
using MediatR;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer
{
    /// <summary>
    /// Pushed after the scheduled transfer wizard started from a browser saved a new schedule:
    /// that browser's home item opens the scheduled transfer list.
    /// </summary>
    public class OpenScheduledTransferDialogNotification : INotification
    {
        public string ScheduledTransferToSelectId { get; set; }

        public BrowserViewModel BrowserVm { get; set; }
    }
}
