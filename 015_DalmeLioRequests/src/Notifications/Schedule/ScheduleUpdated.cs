using MediatR;
using DalmeLio.Models.Schedule;

namespace DalmeLio.Requests.Notifications.Schedule
{
    /// <summary>
    /// Pushed after a schedule was saved with changes.
    /// </summary>
    public class ScheduleUpdated : INotification
    {
        public ScheduleItem Item { get; set; }
    }
}
