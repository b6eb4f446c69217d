/*
 * MediatR request with no result carrying the schedule item to update.
 */
using MediatR;
using DalmeLio.Models.Schedule;

namespace DalmeLio.Requests.Requests.Schedule
{
    public class UpdateScheduleRequest : IRequest
    {
        public ScheduleItem Model { get; set; }
    }
}
