/*
 * Declares update checking and applying, with progress, state and version properties for callers
 * to observe.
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
