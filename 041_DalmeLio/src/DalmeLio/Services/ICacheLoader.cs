/*
 * Declares asynchronous saving and loading of a cache with no arguments.
 */
using System.Threading.Tasks;

namespace DalmeLio.Services
{
	public interface ICacheLoader
	{
		Task Save();

		Task Load();
	}
}
