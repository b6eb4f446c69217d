using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Models.Sync;

namespace DalmeLio.Requests.Services
{
    /// <summary>
    /// Stored sync pairings: add, change, remove and list.
    /// </summary>
    public interface ISyncRequestsService
    {
        Task<string> Add(SyncItem model);

        Task Remove(string id);

        Task<List<SyncItem>> GetAll();

        Task Update(SyncItem model);
    }
}
