using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Models.Backup;

namespace DalmeLio.Requests.Services
{
    /// <summary>
    /// Backup operations as seen by the UI; each call is one mediator message handled by the
    /// BackupSync module.
    /// </summary>
    public interface IBackupRequestsService
    {
        Task<string> Add(BackupItem model, bool runImmediately);

        Task Update(BackupItem model, BackupItem oldModel = null);

        Task RemoveRun(BackupItem model, BackupRun run);

        Task Remove(string id);

        Task Run(string id);

        Task Stop(string id);

        Task<bool> HasScheduledBackups();

        Task<int> GetActiveCount();

        Task<List<BackupItem>> GetAll();
    }
}
