/*
 * Abstract base that keeps the IMediator given to its constructor and hands it to subclasses
 * through the protected Mediator property.
 */
using MediatR;
using Microsoft.Extensions.Logging;

namespace DalmeLio.Core.Services.Implementation;

public abstract class RequestServiceBase
{
    private readonly IMediator _mediator;

    protected RequestServiceBase(IMediator mediator)
    {
        _mediator = mediator;
    }
    
    protected IMediator Mediator => _mediator;
}
