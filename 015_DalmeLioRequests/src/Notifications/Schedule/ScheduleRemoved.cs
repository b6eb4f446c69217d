using MediatR;

namespace DalmeLio.Requests.Notifications.Schedule
{
    /// <summary>
    /// Pushed after the schedule with this id was deleted.
    /// </summary>
    public class ScheduleRemoved : INotification
    {
        public string Id { get; set; }
    }
}
