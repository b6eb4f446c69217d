/*
 * An empty initialization request marked with order priority 100.
 */
using DalmeLio.Core.Models;
using DalmeLio.Requests;

namespace DalmeLio.Services.Initialization
{
    [OrderPriority(100)]
    public class ScheduledJobsInitRequest : IInitializeServiceRequest
    {
    }
}
