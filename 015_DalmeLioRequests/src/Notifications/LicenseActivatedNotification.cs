using MediatR;

namespace DalmeLio.Requests.Notifications
{
    /// <summary>
    /// Pushed after a licence or a trial was activated, so menus and gated features refresh.
    /// </summary>
    public class LicenseActivatedNotification : INotification
    {
    }
}
