using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Models.Backup;

namespace DalmeLio.BackupSync.Backup.Services
{
	/// <summary>
	/// Stores backups, keeps their "Backup_{id}" scheduler jobs in step with them and starts or
	/// stops runs. Implemented by <see cref="Implementation.BackupService"/>.
	/// </summary>
	public interface IBackupService
	{
		/// <summary>
		/// Assigns a new id, schedules a scheduled backup, stores it and returns the id; with
		/// <paramref name="runImmediately"/> a first run is started at once.
		/// </summary>
		Task<string> Add(BackupItem backup, bool runImmediately);

		Task Remove(string id);

		/// <summary>
		/// Saves the model; with a previous model the job is cancelled or rescheduled when the
		/// schedule changed. Jobs pass no previous model for status-only updates.
		/// </summary>
		Task Update(BackupItem model, BackupItem previousModel = null);

		Task<List<BackupItem>> GetAll();

		Task<BackupItem> Get(string backupId);

		/// <summary>
		/// Removes every backup whose target or any source lies on the given storage account.
		/// </summary>
		Task EnsureDeleted(int storageId);

		/// <summary>
		/// Follow-up of a finished run: notifications, then retention cleaning.
		/// </summary>
		Task OnBackupEnded(BackupItem backup, BackupRun run);

		/// <summary>
		/// Start-up pass: repairs interrupted runs, applies the missed-run policy and schedules
		/// every scheduled backup again.
		/// </summary>
		Task Init();

		Task Run(string backupId);

		void Stop(string backupId);

		Task<int> GetActiveCount();

		/// <summary>
		/// Removes one run from the history together with its snapshot folder on the target.
		/// </summary>
		Task RemoveRun(BackupItem backup, BackupRun run);

		Task<bool> HasScheduledBackups();
	}
}
