using MediatR;
using DalmeLio.Models.Notifications;

namespace DalmeLio.Requests.Requests.Notifications
{
    /// <summary>
    /// Shows a toast (popup) notification. NoHide keeps it open until clicked; SoundName picks
    /// the sound played with it.
    /// </summary>
    public class ShowToastNotificationCommand : IRequest
    {
        public NotificationType Type { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public bool NoHide { get; set; }

        public string SoundName { get; set; }
    }
}
