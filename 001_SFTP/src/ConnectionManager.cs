using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using Renci.SshNet.Common;

namespace SFTP
{
    /// <summary>
    /// Finds items by path on the server when the cache does not know them, so an SFTP path typed
    /// or stored elsewhere (favourites, command line) opens without browsing to it first.
    /// </summary>
    public class ConnectionManager : ConnectionManagerBase
    {
        public ConnectionManager(AccountBase account) : base(account)
        {
        }

        public override FileEntryBase GetItemByPath(string path, bool isDirectory)
        {
            var cached = base.GetItemByPath(path, isDirectory);
            if (cached != null)
            {
                return cached;
            }

            try
            {
                // "/" and the account's other paths are relative to the home folder.
                var item = Api.ResolvePath(path).GetAwaiter().GetResult();
                return item != null && item.IsDirectory == isDirectory ? item : null;
            }
            catch (SftpPathNotFoundException)
            {
                return null;
            }
        }
    }
}
