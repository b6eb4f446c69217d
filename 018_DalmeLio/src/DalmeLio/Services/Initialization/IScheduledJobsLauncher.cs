/*
 * Handles the MediatR ScheduledJobsInitRequest by asking the scheduler to run StartupJob under the
 * job ID ContinueTransferJob. It completes with Unit once that call's task has finished.
 */
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Services;
using MediatR;

namespace DalmeLio.Services.Initialization;

internal class IScheduledJobsLauncher : IRequestHandler<ScheduledJobsInitRequest>
{
    private readonly ISchedulerService _schedulerService;

    public IScheduledJobsLauncher(ISchedulerService schedulerService)
    {
        _schedulerService = schedulerService;
    }

    public async Task<Unit> Handle(ScheduledJobsInitRequest request, CancellationToken cancellationToken)
    {
        await _schedulerService.RunJob(typeof(StartupJob), new DefaultScheduledJobParameters {
            JobId = "ContinueTransferJob"
        });

        return await Task.FromResult(Unit.Value);
    }
}
