/*
 * MediatR request with no result that removes the schedule with the given id.
 */
using MediatR;

namespace DalmeLio.Requests.Requests.Schedule
{
    public class RemoveScheduleRequest : IRequest
    {
        public string Id { get; set; }
    }
}
