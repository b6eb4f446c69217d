using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.BackupSync.ScheduledTransfer.Services
{
    /// <summary>
    /// Stores scheduled transfers, keeps their "ScheduledTransfer_{id}" scheduler jobs in step
    /// with them and starts or stops runs. Implemented by
    /// <see cref="Implementation.ScheduledTransferService"/>.
    /// </summary>
    public interface IScheduledTransferService
    {
        Task<string> Add(ScheduledTransferItem item, bool runImmediately);

        Task Remove(string id);

        /// <summary>
        /// Saves the model; with a previous model the job is cancelled or rescheduled when the
        /// schedule changed.
        /// </summary>
        Task Update(ScheduledTransferItem model, ScheduledTransferItem previousModel = null);

        Task<List<ScheduledTransferItem>> GetAll();

        Task<ScheduledTransferItem> Get(string scheduledTransferId);

        Task EnsureDeleted(int storageId);

        /// <summary>
        /// Follow-up of a finished run: sends the completion notifications.
        /// </summary>
        Task OnScheduledTransferEnded(ScheduledTransferItem item, ScheduledTransferRun run);

        Task Init();

        Task Run(string scheduledTransferId);

        void Stop(string scheduledTransferId);

        Task<int> GetActiveCount();

        Task RemoveRun(ScheduledTransferItem item, ScheduledTransferRun run);

        Task<bool> HasScheduledTransfersWithSchedule();
    }
}
