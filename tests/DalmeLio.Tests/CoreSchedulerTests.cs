/*
 * Tests the scheduler service resolved from the shared container: it builds cron and
 * fixed-interval triggers, hands parameters to a job run, and checks how the parallel worker
 * finishes after a fault or a cancellation. ProbeJob reports what it received through a static
 * completion source, so the test that runs it can await the job from outside.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using Quartz;
using Xunit;

namespace DalmeLio.Tests
{
    public class ProbeJobParameters : BaseScheduledJobParameters
    {
        public string Payload { get; set; }
    }

    public class ProbeJob : BaseScheduledJob<ProbeJobParameters>
    {
        /// <summary>
        /// Static so the test can see the run made by the job instance the scheduler creates;
        /// TrySetResult keeps only the first result and does not throw if the job runs again.
        /// </summary>
        public static readonly TaskCompletionSource<string> Received = new TaskCompletionSource<string>();

        protected override Task Execute(ProbeJobParameters data, IJobExecutionContext context)
        {
            Received.TrySetResult(data.JobId + ":" + data.Payload);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Tests in the Container collection share its fixture, and xUnit runs them one after another
    /// rather than in parallel.
    /// </summary>
    [Collection("Container")]
    public class CoreSchedulerTests
    {
        [Fact]
        public void CronScheduleComputesTheNextRun()
        {
            var scheduler = ContainerFixture.Container.Resolve<ISchedulerService>();

            // Quartz cron fields start with seconds, minutes, hours, so this fires daily at 03:30;
            // from today plus two days at 04:00, that day's run has passed, so the next fire is
            // today plus three days at 03:30.
            var trigger = scheduler.GetTrigger(new BaseScheduledJobParameters { JobId = "nightly", CronExpression = "0 30 3 * * ?" });
            var after = new DateTimeOffset(DateTime.Today.AddDays(2).AddHours(4));
            var next = trigger.GetFireTimeAfter(after).Value.LocalDateTime;

            Assert.Equal(DateTime.Today.AddDays(3).AddHours(3).AddMinutes(30), next);
        }

        [Fact]
        public void IntervalScheduleStartsAtItsStartTime()
        {
            var scheduler = ContainerFixture.Container.Resolve<ISchedulerService>();
            var start = DateTime.Now.AddHours(1);

            var trigger = scheduler.GetTrigger(new BaseScheduledJobParameters { JobId = "every", IntervalInSeconds = 600, StartTime = start });

            Assert.Equal(start, trigger.GetFireTimeAfter(start.AddSeconds(-1)).Value.LocalDateTime, TimeSpan.FromSeconds(1));
            // With a 600-second interval the fires fall at start, +10 min and +20 min, so after
            // +15 min the next one is +20 min; the one-second tolerance absorbs sub-second
            // differences.
            Assert.Equal(start.AddMinutes(20), trigger.GetFireTimeAfter(start.AddMinutes(15)).Value.LocalDateTime, TimeSpan.FromSeconds(1));
            // Parameters with neither a cron expression nor an interval must be refused with
            // exactly Exception, not a subtype.
            Assert.Throws<Exception>(() => scheduler.GetTrigger(new BaseScheduledJobParameters { JobId = "none" }));
        }

        [Fact]
        public async Task RunJobHandsTheParametersToTheJob()
        {
            var scheduler = ContainerFixture.Container.Resolve<ISchedulerService>();
            await ContainerFixture.StartSchedulerOnce(scheduler);

            await scheduler.RunJob(typeof(ProbeJob), new ProbeJobParameters { JobId = "probe", Payload = "hello" });

            // WaitAsync turns a job that never runs into a TimeoutException after 20 seconds
            // instead of a hung test.
            var received = await ProbeJob.Received.Task.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal("probe:hello", received);
            await Assert.ThrowsAsync<Exception>(() => scheduler.RunJob(typeof(ProbeJob), new ProbeJobParameters()));
        }

        [Fact]
        public async Task A_worker_finishes_after_an_item_throws_at_once_or_its_queue_is_cancelled()
        {
            var worker = new DalmeLio.Core.Misc.ParallelTasksWorker(1);
            // The item throws while it is being started instead of returning a faulted task; the
            // worker must still finish and record the fault.
            worker.AddNewWorkItem(() => throw new InvalidOperationException("at once"));
            await worker.WaitAsync().WaitAsync(TimeSpan.FromSeconds(5));
            Assert.True(worker.IsAnyTaskFaulted);

            var gate = new TaskCompletionSource();
            var cancelled = new DalmeLio.Core.Misc.ParallelTasksWorker(1);
            // The first item blocks on the gate while the second waits behind it; Cancel comes
            // before the gate opens, and the wait taken then must end within five seconds once the
            // gate is released.
            cancelled.AddNewWorkItem(() => gate.Task);
            cancelled.AddNewWorkItem(() => Task.CompletedTask);
            cancelled.Cancel();
            var wait = cancelled.WaitAsync();
            gate.SetResult();
            await wait.WaitAsync(TimeSpan.FromSeconds(5));
        }
    }
}
