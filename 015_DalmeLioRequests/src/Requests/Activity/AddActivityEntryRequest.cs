using MediatR;
using DalmeLio.Models.Activity;

namespace DalmeLio.Requests.Requests.Activity
{
    /// <summary>
    /// Appends one line to the activity log. The handler fills in the id, the timestamp (when unset)
    /// and the ordinal.
    /// </summary>
    public class AddActivityEntryRequest : IRequest
    {
        public ActivityEntry Entry { get; set; }
    }
}
