/*
 * Wraps a Quartz scheduler so callers can start and stop it, list, delete and clear jobs, and
 * schedule jobs built from a parameters object. Each job is stored under its JobId in the
 * DefaultScheduleOptions.GroupId group, and its trigger under the same id in the JobDataGroupId
 * group. ScheduleJob gets a recurring trigger from GetTrigger unless one is passed in, while
 * RunJob builds a trigger that fires once right away. Start must come before Stop, and Stop
 * succeeds only once.
 */
using Autofac;
using DalmeLio.Core.Misc;
using Quartz;
using Quartz.Impl.Matchers;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Misc.Scheduler;

namespace DalmeLio.Core.Services.Implementation
{
    public class SchedulerService : ISchedulerService
    {
        private readonly IScheduler _scheduler;

        public SchedulerService(IScheduler scheduler)
        {
            _scheduler = scheduler;
        }
        
        /// <summary>
        /// Throws rather than start twice, and registers the job and trigger listeners only after
        /// the scheduler has started, once per successful call.
        /// </summary>
        public async Task Start()
        {
            if (_scheduler.IsStarted)
                throw new Exception("Already started");

            await _scheduler.Start();

            _scheduler.ListenerManager.AddJobListener(new Scheduler.JobListener().BuildUp(false));
            _scheduler.ListenerManager.AddTriggerListener(new Scheduler.JobTriggerListener().BuildUp(false));
        }

        /// <summary>
        /// Requires a started scheduler that has not yet been shut down; each check throws a plain
        /// Exception with its own message.
        /// </summary>
        public async Task Stop()
        {
            if (!_scheduler.IsStarted)
                throw new Exception("Not started");

            if (_scheduler.IsShutdown)
                throw new Exception("Already shutdown");

            await _scheduler.Shutdown();
        }

        /// <summary>
        /// Walks every job group, then every job key matched in that group, and returns only each
        /// job's name; with no groups the list comes back empty.
        /// </summary>
        public async Task<List<ScheduledJobInfo>> GetJobs()
        {
            var jobs = new List<ScheduledJobInfo>();

            var groups = await _scheduler.GetJobGroupNames();
            
            foreach (var group in groups)
            {
                var jobKeys = await _scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupContains(group));

                foreach (var jobKey in jobKeys)
                {
                    var job = await _scheduler.GetJobDetail(jobKey);

                    jobs.Add(new ScheduledJobInfo
                    {
                        Id = job.Key.Name
                    });
                }
            }

            return jobs;
        }

        /// <summary>
        /// Looks only in the group that ScheduleJob and RunJob use, and passes on Quartz's result,
        /// which is false when no job with that id was found there.
        /// </summary>
        public async Task<bool> DeleteJob(string jobId)
        {
            return await _scheduler.DeleteJob(new JobKey(jobId, Quartz.DefaultScheduleOptions.GroupId));
        }

        public void Clear()
        {
            // Waits for the removal, so jobs scheduled after this call are kept and its errors reach
            // the caller.
            _scheduler.Clear().GetAwaiter().GetResult();
        }

        /// <summary>
        /// JobId is required because it names both the job and, through GetTrigger, its trigger; a
        /// caller-supplied trigger replaces the one GetTrigger would build.
        /// </summary>
        public async Task ScheduleJob(Type type, BaseScheduledJobParameters parameters, ITrigger trigger = null)
        {
            if (string.IsNullOrEmpty(parameters.JobId))
                throw new Exception("Job id should be specified");

            var job = JobBuilder.Create(type)
                                .WithIdentity(parameters.JobId, Quartz.DefaultScheduleOptions.GroupId)
                                .FillParameters(parameters)
                                .Build();

            if (trigger == null)
            {
                trigger = GetTrigger(parameters);
            }

            await _scheduler.ScheduleJob(job, trigger);
        }

        /// <summary>
        /// An interval wins over a cron expression when both are set, and having neither throws.
        /// For example, IntervalInSeconds = 300 with no StartTime fires now and then every 300
        /// seconds without end; a cron trigger always starts now and ignores StartTime.
        /// </summary>
        public ITrigger GetTrigger(BaseScheduledJobParameters parameters)
        {
            var trigger = TriggerBuilder.Create()
                                        .WithIdentity(parameters.JobId, Quartz.DefaultScheduleOptions.JobDataGroupId)
                                        .WithPriority(parameters.Priority);

            if (parameters.IntervalInSeconds.HasValue)
            {
                // An "every N" schedule repeats at its interval from its start time.
                trigger = trigger.WithSimpleSchedule(x => x.WithInterval(TimeSpan.FromSeconds(parameters.IntervalInSeconds.Value)).RepeatForever());
                if (parameters.StartTime.HasValue)
                {
                    trigger = trigger.StartAt(parameters.StartTime.Value);
                }
                else
                {
                    trigger = trigger.StartNow();
                }
            }
            else if (!string.IsNullOrEmpty(parameters.CronExpression))
            {
                trigger = trigger.WithCronSchedule(parameters.CronExpression).StartNow();
            }
            else
            {
                throw new Exception("No schedule specified");
            }

            var built = trigger.Build();
            // An "every N" trigger with a start time gets its first fire time here, so the
            // missed-run checks count its fire times from that start (Quartz's fire-time count
            // moves an uncomputed trigger's start to the count's own start).
            if (parameters.IntervalInSeconds.HasValue && parameters.StartTime.HasValue)
                ((Quartz.Spi.IOperableTrigger)built).ComputeFirstFireTimeUtc(null);
            return built;
        }

        /// <summary>
        /// Blocks on the group-name query and reports true when the scheduler holds no job groups
        /// at all.
        /// </summary>
        public bool IsEmpty()
        {
            return !_scheduler.GetJobGroupNames().Result.Any();
        }
        
        /// <summary>
        /// Uses the same job and trigger ids as ScheduleJob, but the trigger has no repeat
        /// schedule, so the job runs once, immediately.
        /// </summary>
        public async Task RunJob(Type type, BaseScheduledJobParameters parameters)
        {
            if (string.IsNullOrEmpty(parameters.JobId))
                throw new Exception("Job id should be specified");

            var job = JobBuilder.Create(type)
                                .WithIdentity(parameters.JobId, Quartz.DefaultScheduleOptions.GroupId)
                                .FillParameters(parameters)
                                .Build();

            var jobTrigger = TriggerBuilder.Create()
                                        .WithIdentity(parameters.JobId, Quartz.DefaultScheduleOptions.JobDataGroupId)
                                        .WithPriority(parameters.Priority)
                                        .StartNow()
                                        .Build();


            await _scheduler.ScheduleJob(job, jobTrigger);
   
        }

    }
}
