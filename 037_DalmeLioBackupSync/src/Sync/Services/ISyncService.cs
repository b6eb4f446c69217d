using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Models.Sync;

namespace DalmeLio.BackupSync.Sync.Services
{
	/// <summary>
	/// Stores sync pairings. Implemented by <see cref="Implementation.SyncService"/>.
	/// </summary>
	public interface ISyncService
	{
		/// <summary>
		/// Assigns a new id and returns it.
		/// </summary>
		Task<string> Add(SyncItem requestModel);

		Task Remove(string id);

		Task Update(SyncItem model);

		Task<List<SyncItem>> GetAll();

		Task EnsureDeleted(int storageId);
	}
}
