/*
 * Maps schedule add, remove, list and update calls to MediatR requests and returns each mediator
 * task, so results come from the handlers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using DalmeLio.Models.Schedule;
using DalmeLio.Requests.Requests.Schedule;

using MediatR;

namespace DalmeLio.Requests.Services.Implementation
{
    public class ScheduleRequestsService : RequestServiceBase, IScheduleRequestsService
    {
        public ScheduleRequestsService(IMediator mediator) : base(mediator)
        {
        }

        /// <summary>
        /// The string result is whatever the add handler returns for the new schedule.
        /// </summary>
        public Task<string> Add(ScheduleItem model)
        {
            return Mediator.Send(new AddNewScheduleRequest { Model = model });
        }

        public Task Remove(string id)
        {
            return Mediator.Send(new RemoveScheduleRequest { Id = id });
        }

        public Task<List<ScheduleItem>> GetAll()
        {
            return Mediator.Send(new GetAllScheduleRequest());
        }

        /// <summary>
        /// Unlike the backup and transfer services, update takes no previous model; only the new
        /// item is sent.
        /// </summary>
        public Task Update(ScheduleItem model)
        {
            return Mediator.Send(new UpdateScheduleRequest { Model = model });
        }
    }
}
