using MediatR;

namespace DalmeLio.Requests.Notifications.Misc
{
    /// <summary>
    /// Pushed once the main window and its start page are up; the job schedulers start on it.
    /// </summary>
    public class FullUiInitialized : INotification
    {
    }
}
