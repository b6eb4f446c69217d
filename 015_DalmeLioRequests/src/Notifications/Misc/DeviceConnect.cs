using MediatR;

namespace DalmeLio.Requests.Notifications.Misc
{
    /// <summary>
    /// Pushed when a drive is plugged in, or, with IsDisconnect, unplugged, so local listings refresh.
    /// </summary>
    public class DeviceConnect : INotification
    {
        public bool IsDisconnect { get; set; }
    }
}
