using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CefSharp;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.GUI.Logs;
using DalmeLio.Transfers.GUI.Misc;
using DalmeLio.Transfers.Misc;
using Microsoft.Extensions.Logging;
using RalroRel.HttpServer;
using AccountsProvider = DalmeLio.Core.Base.AccountsProvider;

namespace DalmeLio.Apps
{
    public abstract class LocalWebApp : WebApp
    {
        public override string Url => BaseUrl + "/app/index.html";

        public override string HostStorageName => AccountProviderNames.LocalAccount;

        protected override Task<FileEntryBase> GetTempWorkFolder()
        {
            return  Task.FromResult(TempStorage.GetTempFolder(File?.Size));
        }

        [HttpMethod("GET", "/app/*")]
        public async Task GetAppFile(HttpRequestArgs args)
        {
            // Drops the five-character "/app/" prefix, so "/app/js/main.js" becomes "js/main.js",
            // which is then mapped under index_files.
            var target = args.Request.Path.Substring(5);

            var indexHtmlDirectoryPath = Path.Combine(LocalDirectoryPath, "index_files");
            var indexHtmlFullPath = CommonHelper.PathCombine(indexHtmlDirectoryPath, target.Replace('/', Path.DirectorySeparatorChar));

            // A request that resolves outside index_files, for example through "..", makes the
            // method return without writing anything.
            if (!IsWithinDirectory(indexHtmlDirectoryPath, indexHtmlFullPath))
                return;

            var parent = CommonHelper.GetParent(indexHtmlFullPath);
            var name = CommonHelper.GetName(indexHtmlFullPath);

            var parentFolderItem = ConnectionManagerProvider.GetConnectionManager(HostStorage)
                .GetItemByPath(parent, true);

            if (parentFolderItem == null)
                return;

            var itemList = await ConnectionManagerProvider.GetConnectionManager(HostStorage)
                .GetFolderContent(parentFolderItem);

            // The name match is exact and case-sensitive. FullName is then set to the Unix-style
            // local path, and the file is written with the variables from GetVars, which are none
            // by default.
            var fileEntry = itemList.SingleOrDefault(i => i.Name == name);
            if (fileEntry == null)
                return;

            fileEntry.FullName = CommonHelper.ConvertWindowsPathToUnixPath(indexHtmlFullPath);

            await HttpServerHelper.Write(fileEntry, args, GetVars(fileEntry));
        }

        protected virtual Dictionary<string, string> GetVars(FileEntryBase file) => null;

        /// <summary>
        /// The separator appended to the base stops a sibling folder such as index_files2 from
        /// passing the prefix test. The comparison ignores case, and any path error counts as
        /// outside.
        /// </summary>
        private static bool IsWithinDirectory(string directoryPath, string path)
        {
            try
            {
                var basePath = Path.GetFullPath(directoryPath)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override AccountBase GetHostStorage(AccountBase srcStorage)
        {
            return AccountsProvider.Instance.LocalAccount;
        }

        protected override Task OnOpen()
        {
            HttpServer.AddHandler(this);
            return base.OnOpen();
        }

        /// <summary>
        /// Returns null when the script's result is not a string.
        /// </summary>
        protected async Task<string> EvaluateScript(string script)
        {
            return (await WebBrowser.EvaluateScriptAsync(script)).Result as string;
        }
    }
}
