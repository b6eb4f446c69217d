using System.Threading.Tasks;
using DalmeLio.Core.Models;

namespace DalmeLio.Core.Base
{
    public partial class ConnectionManagerBase
    {
        /// <summary>Asks the provider for a public link to the item.</summary>
        public Task<string> GetShareLink(FileEntryBase item)
        {
            return ExecuteApiCall(() => Api.GetShareLink(item), $"GetShareLink {item}");
        }
    }
}
