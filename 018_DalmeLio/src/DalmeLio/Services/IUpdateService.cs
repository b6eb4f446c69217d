/*
 * Contract for checking and installing updates asynchronously, with status, version and integer
 * progress.
 */
using System.Threading.Tasks;

namespace DalmeLio.Services
{
	public interface IUpdateService
	{
		Task CheckForUpdates();

		Task Update();

		bool IsUpdateInProgress { get; }

		bool IsNewVersionApplied { get; }

		string NewUpdateVersion { get; }

		int Progress { get; }
	}
}
