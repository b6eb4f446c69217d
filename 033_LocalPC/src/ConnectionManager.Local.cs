using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;

namespace LocalPC
{
    public partial class ConnectionManager
    {
        private FileEntryBase _rootEntry;

        public ConnectionManager(AccountBase account) : base(account)
        {
        }

        /// <summary>
        /// The single entry at the top of the account (GetFilesAndFolders); the Api takes its ID as
        /// the root folder's ID.
        /// </summary>
        internal FileEntryBase RootEntry =>
            _rootEntry ?? (_rootEntry = GetFilesAndFolders(new DalmeLio.Core.Models.GenericData.Account(Account), null).First());

        /// <summary>
        /// The local disk is read on every call, so changes made outside the program show at once.
        /// </summary>
        protected override Task<bool> ShouldUseCachedContent(FileEntryBase folder)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Reads the item from disk. Accepts a local path ("C:\dir", "/tmp/dir") as well as the
        /// account's form ("/C:/dir"); "/" is the account's root. Null when nothing is there.
        /// </summary>
        public override FileEntryBase GetItemByPath(string path, bool isDirectory)
        {
            var api = (Api)Api;
            if (string.IsNullOrEmpty(path) || path.Trim('/', '\\').Length == 0)
            {
                return api.GetRootFolder();
            }

            return api.ToFileEntry(LocalStorageApiHelper.ToLocalPath(path));
        }
    }
}
