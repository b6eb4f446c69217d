/*
 * Handles the scheduled-jobs startup request by asking the scheduler to run ScheduledInitJob under
 * its default job id.
 */
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using Dalmelio.Requests;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace DalmeLio.Services.Initialization;

/// <summary>
/// The value is set against 20 on InitializeMainRequest and 50 on InitializeGuiRequest.
/// </summary>
[OrderPriority(100)]
public class ScheduledJobsInitRequest : IInitializeServiceRequest;

internal class IScheduledJobsLauncher : IRequestHandler<ScheduledJobsInitRequest>
{
    private readonly ISchedulerService _schedulerService;

    public IScheduledJobsLauncher(ISchedulerService schedulerService)
    {
        _schedulerService = schedulerService;
    }

    public async Task<Unit> Handle(ScheduledJobsInitRequest request, CancellationToken cancellationToken)
    {
        await _schedulerService
            .RunJob(typeof(ScheduledInitJob),
                new ScheduledJobParameters { JobId = ScheduledInitJob.DefaultJobId });

        return Unit.Value;
    }
}
