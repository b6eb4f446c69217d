using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Models.Activity;

namespace DalmeLio.Requests.Services
{
    /// <summary>
    /// The unified activity log: jobs write their lines here and the activity page reads them
    /// back through an <see cref="ActivityQuery"/>.
    /// </summary>
    public interface IActivityRequestsService
    {
        /// <summary>
        /// Writes one line. scopeId is the job the line is about (ActivityEntry.SourceId),
        /// objectName the job's display name (SourceName) and runId the run it belongs to
        /// (CorrelationId); the optional ones stay null when left out.
        /// </summary>
        Task Add(ActivitySource source, ActivitySeverity severity, string message, string title = null, string scopeId = null, string objectName = null, string runId = null, string detail = null);

        Task Add(ActivityEntry entry);

        Task<List<ActivityEntry>> Get(ActivityQuery query = null);

        Task Clear();
    }
}
