using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.Requests.Services
{
    /// <summary>
    /// Scheduled transfer operations as seen by the UI; each call is one mediator message handled
    /// by the BackupSync module.
    /// </summary>
    public interface IScheduledTransferRequestsService
    {
        Task<string> Add(ScheduledTransferItem model, bool runImmediately);

        Task Update(ScheduledTransferItem model, ScheduledTransferItem oldModel = null);

        Task RemoveRun(ScheduledTransferItem model, ScheduledTransferRun run);

        Task Remove(string id);

        Task Run(string id);

        Task Stop(string id);

        Task<bool> HasScheduledTransfersWithSchedule();

        Task<int> GetActiveCount();

        Task<List<ScheduledTransferItem>> GetAll();
    }
}
