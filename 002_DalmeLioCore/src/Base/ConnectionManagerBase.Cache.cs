using System.Threading.Tasks;
using DalmeLio.Core.Models;

namespace DalmeLio.Core.Base
{
    public partial class ConnectionManagerBase
    {
        /// <summary>
        /// A listing asked of the connection manager is read from the server (and stored in the
        /// cache); the browser shows a recent cached listing itself before it asks, so a refresh
        /// and the reload after a transfer get the server's listing.
        /// </summary>
        protected virtual Task<bool> ShouldUseCachedContent(FileEntryBase folder)
        {
            return Task.FromResult(false);
        }
    }
}
