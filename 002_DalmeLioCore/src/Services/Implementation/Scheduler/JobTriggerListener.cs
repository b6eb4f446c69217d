/*
 * Quartz trigger listener that logs misfired triggers by their job's name and otherwise does
 * nothing. Its veto hook always lets the job run.
 */
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Microsoft.Extensions.Logging;
using Quartz.Util;

namespace DalmeLio.Core.Services.Implementation.Scheduler;

public class JobTriggerListener : ITriggerListener
{
    /// <summary>
    /// Starts as null!, so Logger must be set before any misfire reaches TriggerMisfired.
    /// </summary>
    private  ILogger<JobTriggerListener> _logger=null!;

    public JobTriggerListener() {}

    public ILogger<JobTriggerListener> Logger
    {
        get => _logger;
        set => _logger = value;
    }

    public string Name => nameof(JobTriggerListener);

    public Task TriggerComplete(ITrigger trigger, IJobExecutionContext context,
        SchedulerInstruction triggerInstructionCode, CancellationToken cancellationToken = new CancellationToken())
    {
        return Task.CompletedTask;
    }

    public Task TriggerFired(ITrigger trigger, IJobExecutionContext context, CancellationToken cancellationToken = new CancellationToken())
    {
        return Task.CompletedTask;
    }

    public Task TriggerMisfired(ITrigger trigger, CancellationToken cancellationToken = new CancellationToken())
    {
        // The trigger's JobKey name is what ties this entry to a job, because a misfire comes with
        // no execution context.
        _logger.LogInformation("Trigger was misfired {jobName}", trigger.JobKey.Name);
        
        return Task.CompletedTask;
    }

    public Task<bool> VetoJobExecution(ITrigger trigger, IJobExecutionContext context, CancellationToken cancellationToken = new CancellationToken())
    { 
        // Returning false tells Quartz not to veto, so every fired trigger goes on to run its job.
        return Task.FromResult(false); 
    }
}
