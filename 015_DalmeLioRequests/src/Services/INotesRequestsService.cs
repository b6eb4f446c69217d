using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Models.Notes;

namespace DalmeLio.Requests.Services
{
    /// <summary>
    /// The user's notes: create, edit, rename, star, delete and list.
    /// </summary>
    public interface INotesRequestsService
    {
        Task Update(string id, string content);

        Task<NoteItem> Create(string name, string category = null);

        Task Rename(string id, string name, string category);

        Task ToggleStar(string id);

        Task Delete(string id);

        Task<List<NoteItem>> GetAll();
    }
}
