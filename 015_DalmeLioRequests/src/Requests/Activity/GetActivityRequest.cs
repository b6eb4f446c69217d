using System.Collections.Generic;
using MediatR;
using DalmeLio.Models.Activity;

namespace DalmeLio.Requests.Requests.Activity
{
    /// <summary>
    /// Reads the activity log newest first. A null Query returns every entry.
    /// </summary>
    public class GetActivityRequest : IRequest<List<ActivityEntry>>
    {
        public ActivityQuery Query { get; set; }
    }
}
