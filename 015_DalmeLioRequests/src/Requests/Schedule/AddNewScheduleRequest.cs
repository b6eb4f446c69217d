/*
 * MediatR request that adds a schedule item; its handler returns a string.
 */
using MediatR;
using DalmeLio.Models.Schedule;

namespace DalmeLio.Requests.Requests.Schedule
{
    public class AddNewScheduleRequest : IRequest<string>
    {
        public ScheduleItem Model { get; set; }
    }
}
