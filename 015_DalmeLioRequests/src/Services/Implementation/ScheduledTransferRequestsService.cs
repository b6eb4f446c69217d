/*
 * Exposes scheduled transfer operations as MediatR requests and commands, one per method,
 * returning the mediator's task. Transfers can be added, updated with an optional old model, run,
 * stopped, removed whole or by a single run, listed and counted. Identification is by string id
 * except for Add, Update and RemoveRun, which pass models. The service stores only the mediator,
 * so every result comes from the handlers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Requests.Requests.ScheduledTransfer;

using MediatR;

namespace DalmeLio.Requests.Services.Implementation
{
    public class ScheduledTransferRequestsService : RequestServiceBase, IScheduledTransferRequestsService
    {
        public ScheduledTransferRequestsService(IMediator mediator) : base(mediator)
        {
        }

        /// <summary>
        /// RunImmediately is carried on the request so the handler can start the transfer as part
        /// of adding it; the string returned comes from that handler.
        /// </summary>
        public Task<string> Add(ScheduledTransferItem model, bool runImmediately)
        {
            return Mediator.Send(new AddNewScheduledTransferRequest { Model = model, RunImmediately = runImmediately });
        }

        /// <summary>
        /// OldModel defaults to null and reaches the handler unchanged when omitted.
        /// </summary>
        public Task Update(ScheduledTransferItem model, ScheduledTransferItem oldModel = null)
        {
            return Mediator.Send(new UpdateScheduledTransferRequest { Model = model, OldModel = oldModel });
        }

        /// <summary>
        /// Sends the transfer and the run together so the handler can remove that run from that
        /// transfer.
        /// </summary>
        public Task RemoveRun(ScheduledTransferItem model, ScheduledTransferRun run)
        {
            return Mediator.Send(new RemoveScheduledTransferRunRequest { Model = model, Run = run });
        }

        public Task Remove(string id)
        {
            return Mediator.Send(new RemoveScheduledTransferRequest { Id = id });
        }

        /// <summary>
        /// Run and Stop both address the transfer only by id and return no result.
        /// </summary>
        public Task Run(string id)
        {
            return Mediator.Send(new RunScheduledTransferCommand { Id = id });
        }

        public Task Stop(string id)
        {
            return Mediator.Send(new StopScheduledTransferCommand { Id = id });
        }

        /// <summary>
        /// The handler decides which transfers count as having a schedule; this method only
        /// forwards the question.
        /// </summary>
        public Task<bool> HasScheduledTransfersWithSchedule()
        {
            return Mediator.Send(new HasScheduledTransfersWithScheduleRequest());
        }

        public Task<int> GetActiveCount()
        {
            return Mediator.Send(new GetActiveScheduledTransfersCount());
        }

        public Task<List<ScheduledTransferItem>> GetAll()
        {
            return Mediator.Send(new GetAllScheduledTransfersRequest());
        }
    }
}
