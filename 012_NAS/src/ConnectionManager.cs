/*
 * Finds NAS items by path, trying the base class's lookup first and reading the share on disk only
 * when that lookup finds nothing.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;

namespace NAS
{
    public class ConnectionManager : ConnectionManagerBase
    {
        public ConnectionManager(Account account) : base(account)
        {
        }

        /// <summary>
        /// A hit from the base lookup has its properties refreshed through the API, blocking on
        /// Wait. Otherwise the Unix path is converted to a Windows path and read through this
        /// module's Api, and a found entry gets FullName in "/" form, with any remaining
        /// backslashes replaced. The cast requires ApiProvider to return this module's Api for the
        /// account.
        /// </summary>
        public override FileEntryBase GetItemByPath(string path, bool isDirectory)
        {
            FileEntryBase resource = base.GetItemByPath(path, isDirectory);
            if (resource != null)
            {
                ApiProvider.GetApi(Account).UpdateItemProperties(resource).Wait();
                return resource;
            }

            resource = ((Api)ApiProvider.GetApi(Account)).ToRemoteFileSystemEntry(path.ConvertUnixPathToWindowsPath());
            if (resource != null)
            {
                resource.FullName = path.ConvertWindowsPathToUnixPath().Replace("\\", "/");
            }
            return resource;
        }
    }
}
