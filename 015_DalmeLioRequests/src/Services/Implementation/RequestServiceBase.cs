/*
 * Base class that holds the mediator given at construction for derived request services.
 */
using MediatR;

namespace DalmeLio.Requests.Services.Implementation
{
    public abstract class RequestServiceBase
    {
        /// <summary>
        /// Read-only after construction, so a service always sends through the same mediator.
        /// </summary>
        protected IMediator Mediator { get; }

        protected RequestServiceBase(IMediator mediator)
        {
            Mediator = mediator;
        }
    }
}
