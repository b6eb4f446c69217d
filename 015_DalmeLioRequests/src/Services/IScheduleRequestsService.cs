using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Models.Schedule;

namespace DalmeLio.Requests.Services
{
    /// <summary>
    /// Stored schedules: add, change, remove and list.
    /// </summary>
    public interface IScheduleRequestsService
    {
        Task<string> Add(ScheduleItem model);

        Task Remove(string id);

        Task<List<ScheduleItem>> GetAll();

        Task Update(ScheduleItem model);
    }
}
