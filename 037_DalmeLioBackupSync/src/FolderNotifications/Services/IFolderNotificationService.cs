using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Models.FolderNotification;

namespace DalmeLio.BackupSync.FolderNotifications.Services
{
    /// <summary>
    /// Stores folder watchers and keeps their "FolderNotification_{id}" scheduler jobs in step
    /// with them. Implemented by <see cref="Implementation.FolderNotificationService"/>.
    /// </summary>
    public interface IFolderNotificationService
    {
        Task<string> Add(FolderNotificationItem folderNotification, bool runImmediately);

        Task Remove(string id);

        /// <summary>
        /// Saves the model; the job is only touched when a previous model is given.
        /// </summary>
        Task Update(FolderNotificationItem model, FolderNotificationItem previousModel = null);

        Task<List<FolderNotificationItem>> GetAll();

        Task<FolderNotificationItem> Get(string folderNotificationId);

        Task EnsureDeleted(int storageId);

        /// <summary>
        /// Follow-up of a finished scan: queues the retention cleaning when it is enabled.
        /// </summary>
        Task OnFolderNotificationEnded(FolderNotificationItem folderNotification, FolderNotificationRun run);

        Task Init();

        Task Run(string folderNotificationId);

        Task<int> GetActiveCount();

        Task RemoveRun(FolderNotificationItem folderNotification, FolderNotificationRun run);

        Task<bool> HasScheduledFolderNotifications();
    }
}
