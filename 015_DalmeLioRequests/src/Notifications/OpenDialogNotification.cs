using MediatR;

namespace DalmeLio.Requests.Notifications
{
    /// <summary>
    /// Asks the browser view model BrowserVm to show Dialog over its content.
    /// </summary>
    public class OpenDialogNotification : INotification
    {
        public object BrowserVm { get; set; }

        public object Dialog { get; set; }
    }
}
