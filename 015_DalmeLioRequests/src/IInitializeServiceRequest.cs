using DalmeLio.Core.Services;
using MediatR;

namespace DalmeLio.Requests
{
    /// <summary>
    /// A start-up request: every class implementing it is found by ContainerService (as an
    /// <see cref="IInitializable"/>) and sent once through the mediator by the modules lifetime
    /// service, in the order of its OrderPriority attribute.
    /// </summary>
    public interface IInitializeServiceRequest : IRequest, IInitializable
    {
    }
}
