using MediatR;

namespace DalmeLio.Requests.Notifications
{
    /// <summary>
    /// Pushed when the trial has run out.
    /// </summary>
    public class TrialExpiredNotification : INotification
    {
    }
}
