/*
 * Parameterless MediatR request whose handler returns all schedule items as a list.
 */
using System.Collections.Generic;
using MediatR;
using DalmeLio.Models.Schedule;

namespace DalmeLio.Requests.Requests.Schedule
{
    public class GetAllScheduleRequest : IRequest<List<ScheduleItem>>
    {
    }
}
