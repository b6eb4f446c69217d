using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommandLine;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Cli.Misc;

namespace DalmeLio.Cli.Verbs
{
    /// <summary>
    /// Finds items whose name contains the text by a walk of the folder tree, like the browser's
    /// search. The storages' own searches span the whole drive and give no paths, so none is used.
    /// </summary>
    [Verb("search", HelpText = "Search a folder and its subfolders by name.")]
    public class SearchVerb : IVerb
    {
        [Value(0, MetaName = "path", Required = true, HelpText = "Storage URL of the folder to search.")]
        public string Path { get; set; }

        [Value(1, MetaName = "query", Required = true, HelpText = "Text the names contain.")]
        public string Query { get; set; }

        public async Task<int> Execute()
        {
            var url = StorageUrl.Parse(Path);
            var folder = await PathResolver.Resolve(url, requireExists: true);
            if (!folder.IsDirectory)
                throw new CliException(2, $"not a folder: {url}");

            // Results come in walk order, depth-first, with each match before anything inside it.
            var found = new List<(string Path, FileEntryBase Item)>();
            // Paths are built from the URL as given, so each result starts with it.
            await Walk(url.Account.GetConnectionManager(), folder, url.ToString(), found);

            if (CliOutput.Json)
            {
                CliOutput.WriteJson(found.Select(f => new CliEntryJson
                {
                    Path = f.Path,
                    Name = f.Item.Name,
                    IsDirectory = f.Item.IsDirectory,
                    Size = f.Item.IsDirectory ? (long?)null : f.Item.Size,
                    Modified = f.Item.LastModification
                }));
                return 0;
            }

            var table = new CliTable("TYPE", "PATH", "SIZE");
            foreach (var f in found)
                table.AddRow(f.Item.IsDirectory ? "dir" : "file", f.Path, f.Item.IsDirectory ? "" : Format.Size(f.Item.Size));
            table.Render();
            return 0;
        }

        /// <summary>
        /// Lists every folder below, one at a time and with no depth limit, so a large tree means
        /// many listings.
        /// </summary>
        private async Task Walk(ConnectionManagerBase manager, FileEntryBase folder, string folderUrl,
                                List<(string Path, FileEntryBase Item)> found)
        {
            foreach (var item in await manager.GetFolderContent(folder))
            {
                var itemUrl = StorageUrl.Combine(folderUrl, item.Name);
                // Matching ignores case. The starting folder is never tested, only what lies below
                // it.
                if (CommonHelper.ContainsCaseInsensitive(item.Name, Query))
                    found.Add((itemUrl, item));
                // Folders are walked whether or not their own name matched.
                if (item.IsDirectory)
                    await Walk(manager, item, itemUrl, found);
            }
        }
    }
}
