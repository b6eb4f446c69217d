using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Models.FolderNotification;

namespace DalmeLio.Requests.Services
{
    /// <summary>
    /// Folder watch operations as seen by the UI; each call is one mediator message handled by the
    /// BackupSync module.
    /// </summary>
    public interface IFolderNotificationRequestsService
    {
        Task<string> Add(FolderNotificationItem model, bool runImmediately);

        Task Update(FolderNotificationItem model, FolderNotificationItem oldModel = null);

        Task RemoveRun(FolderNotificationItem model, FolderNotificationRun run);

        Task Remove(string id);

        Task Run(string id);

        Task<bool> HasScheduledFolderNotifications();

        Task<int> GetActiveCount();

        Task<List<FolderNotificationItem>> GetAll();
    }
}
