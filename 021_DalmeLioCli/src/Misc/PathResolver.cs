using System;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;

namespace DalmeLio.Cli.Misc
{
    /// <summary>
    /// Turns a StorageUrl into the item it names.
    /// </summary>
    public static class PathResolver
    {
        /// <summary>
        /// Null when nothing is there, unless requireExists, which makes that an exit-code-3 error.
        /// </summary>
        public static async Task<FileEntryBase> Resolve(StorageUrl url, bool requireExists)
        {
            var api = ApiProvider.GetApi(url.Account);
            var manager = url.Account.GetConnectionManager();
            FileEntryBase entry;
            if (url.ItemId != null)
                entry = await api.GetItemById(url.ItemId);
            else if (url.IsLocal)
                // The local storage reads the disk for a local path as well as the account's form.
                entry = manager.GetItemByPath(url.Path, false);
            else if (url.Path.Trim('/').Length == 0)
                entry = api.GetRootFolder();
            else if (api.SupportsPathResolve)
                // The plug-in's connection manager answers a path the server lacks with null.
                entry = manager.GetItemByPath(url.Path, true) ?? manager.GetItemByPath(url.Path, false);
            else
                entry = await Walk(manager, api.GetRootFolder(), url.Path);

            if (entry == null && requireExists)
                throw new CliException(3, $"not found: {url}");
            return entry;
        }

        private static async Task<FileEntryBase> Walk(ConnectionManagerBase manager, FileEntryBase folder, string path)
        {
            foreach (var name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (folder == null || !folder.IsDirectory)
                    return null;
                var content = await manager.GetFolderContent(folder);
                folder = content.FirstOrDefault(c => c.Name == name);
            }
            return folder;
        }
    }
}
