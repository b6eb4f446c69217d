/*
 * Turns activity calls into MediatR requests and returns the task from the mediator, so awaiting a
 * method waits for its handler. Both Add overloads end in one send path, and queries and clearing
 * each map to a request of their own.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using DalmeLio.Models.Activity;
using DalmeLio.Requests.Requests.Activity;

using MediatR;

namespace DalmeLio.Requests.Services.Implementation
{
    public class ActivityRequestsService : RequestServiceBase, IActivityRequestsService
    {
        public ActivityRequestsService(IMediator mediator) : base(mediator)
        {
        }

        /// <summary>
        /// Packs the loose arguments into an ActivityEntry and reuses the entry overload; optional
        /// fields left out stay null on the entry.
        /// </summary>
        public Task Add(ActivitySource source, ActivitySeverity severity, string message, string title = null, string sourceId = null, string sourceName = null, string correlationId = null, string detail = null)
        {
            return Add(new ActivityEntry
            {
                Source = source,
                Severity = severity,
                Message = message,
                Title = title,
                SourceId = sourceId,
                SourceName = sourceName,
                CorrelationId = correlationId,
                Detail = detail
            });
        }

        public Task Add(ActivityEntry entry)
        {
            return Mediator.Send(new AddActivityEntryRequest { Entry = entry });
        }

        /// <summary>
        /// A null query is passed through unchanged, so the handler decides what an absent filter
        /// returns.
        /// </summary>
        public Task<List<ActivityEntry>> Get(ActivityQuery query = null)
        {
            return Mediator.Send(new GetActivityRequest { Query = query });
        }

        public Task Clear()
        {
            return Mediator.Send(new ClearActivityRequest());
        }
    }
}
