using MediatR;
using DalmeLio.Models.Schedule;

namespace DalmeLio.Requests.Notifications.Schedule
{
    /// <summary>
    /// Pushed after a new schedule was stored.
    /// </summary>
    public class ScheduleAdded : INotification
    {
        public ScheduleItem Item { get; set; }
    }
}
