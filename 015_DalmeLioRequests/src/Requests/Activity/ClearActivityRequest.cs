using MediatR;

namespace DalmeLio.Requests.Requests.Activity
{
    /// <summary>
    /// Removes the whole activity log.
    /// </summary>
    public class ClearActivityRequest : IRequest
    {
    }
}
