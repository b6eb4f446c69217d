/*
 * Carries the Id of the scheduled transfer that a job execution loads.
 */
using DalmeLio.Core.Services;

namespace DalmeLio.BackupSync.ScheduledTransfer.Jobs
{
    public class ScheduledTransferJobParameters : BaseScheduledJobParameters
    {
        public string ScheduledTransferId { get; set; }
    }
}
