using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Models.RecentFiles;

namespace DalmeLio.Requests.Services
{
    /// <summary>
    /// The list of recently opened files. Entries are added when an app opens a file (see
    /// FileOpenedNotification); this service reads and removes them.
    /// </summary>
    public interface IRecentFilesRequestsService
    {
        Task Remove(string id);

        Task RemoveAll();

        Task<List<RecentFileItem>> GetAll();
    }
}
