/*
 * Quartz job listener whose only working hook logs a job's failure after it runs. The veto and
 * before-run callbacks finish at once and do nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Microsoft.Extensions.Logging;
using Quartz.Util;

namespace DalmeLio.Core.Services.Implementation.Scheduler;

public class JobListener : IJobListener
{
    /// <summary>
    /// Set to null! here, so Logger must be assigned before any failing job reaches JobWasExecuted.
    /// </summary>
    private ILogger<JobListener> _logger=null!;

    public JobListener() {}

    public ILogger<JobListener> Logger
    {
        get => _logger;
        set => _logger = value;
    }

    /// <summary>
    /// Quartz tells listeners apart by this name, and it is the same for every instance.
    /// </summary>
    public string Name => nameof(JobListener);

    public Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = new CancellationToken())
    {
        return Task.CompletedTask;
    }

    public Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = new CancellationToken())
    {
        return Task.CompletedTask;
    }

    public Task JobWasExecuted(IJobExecutionContext context, JobExecutionException? jobException, CancellationToken cancellationToken = new CancellationToken())
    {
        if (jobException is not null)
        {
            // GetBaseException gives the innermost exception, so the log shows the root cause
            // instead of the Quartz wrapper.
            _logger.LogError(jobException.GetBaseException(), "Exception in JobChain {jobName} {message}");
        }

        return Task.CompletedTask;
    }
}
