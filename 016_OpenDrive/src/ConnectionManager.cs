using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;

namespace OpenDrive
{
    public class ConnectionManager : ConnectionManagerBase
    {
        public ConnectionManager(AccountBase account) : base(account)
        {
        }

        /// <summary>
        /// The API addresses items by ID and reports no paths, so each listed item's path is made
        /// from the folder it was listed in.
        /// </summary>
        public override async Task<List<FileEntryBase>> GetFolderContent(FileEntryBase folder)
        {
            var content = await base.GetFolderContent(folder);
            if (content != null)
            {
                foreach (var item in content)
                {
                    if (string.IsNullOrEmpty(item.FullName) && !string.IsNullOrEmpty(item.Name))
                        item.FullName = CommonHelper.PathCombine(string.IsNullOrEmpty(folder.FullName) ? "/" : folder.FullName, item.Name);
                }
            }
            return content;
        }
    }
}
