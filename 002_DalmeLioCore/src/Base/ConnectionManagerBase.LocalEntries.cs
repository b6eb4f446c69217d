using System.Collections.Generic;
using DalmeLio.Core.Models;

namespace DalmeLio.Core.Base
{
    public partial class ConnectionManagerBase
    {
        /// <summary>
        /// The entries at the top of the account, before any folder is opened
        /// (<paramref name="multiThreadLoadDirectoryEntry"/> null). By default that is the API's
        /// root folder; a provider whose top is another entry yields that one instead.
        /// </summary>
        protected virtual IEnumerable<FileEntryBase> GetFilesAndFolders(Models.GenericData.Account account, DirectoryEntry multiThreadLoadDirectoryEntry)
        {
            yield return Api.GetRootFolder();
        }
    }
}
