using System.Threading.Tasks;
using DalmeLio.Core.Models;

namespace DalmeLio.Core.Base
{
    public partial class ConnectionManagerBase
    {
        /// <summary>
        /// A folder's cached listing is used while it is recent; otherwise it is read again from
        /// the server.
        /// </summary>
        protected virtual Task<bool> ShouldUseCachedContent(FileEntryBase folder)
        {
            return Task.FromResult(Account.Cache.IsContentRecentlyUpdated(folder));
        }
    }
}
