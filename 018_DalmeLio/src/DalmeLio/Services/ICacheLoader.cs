/*
 * Contract for saving and loading a cache asynchronously, without arguments.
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
