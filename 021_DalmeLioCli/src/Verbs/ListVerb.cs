using System.Linq;
using System.Threading.Tasks;
using CommandLine;
using DalmeLio.Core.Base;
using DalmeLio.Cli.Misc;

namespace DalmeLio.Cli.Verbs
{
    /// <summary>
    /// Lists a folder, folders first, each group by name.
    /// </summary>
    [Verb("list", false, new[] { "ls" }, HelpText = "List the content of a folder.")]
    public class ListVerb : IVerb
    {
        [Value(0, MetaName = "path", Required = true, HelpText = "Storage URL of a folder.")]
        public string Path { get; set; }

        public async Task<int> Execute()
        {
            var url = StorageUrl.Parse(Path);
            // The path must exist and be a folder, or the command exits with code 2.
            var folder = await PathResolver.Resolve(url, requireExists: true);
            if (!folder.IsDirectory)
                throw new CliException(2, $"not a folder: {url}");

            var items = (await url.Account.GetConnectionManager().GetFolderContent(folder))
                .OrderByDescending(i => i.IsDirectory).ThenBy(i => i.Name).ToList();

            if (CliOutput.Json)
            {
                CliOutput.WriteJson(items.Select(i => new CliEntryJson
                {
                    Path = url.Child(i.Name),
                    Name = i.Name,
                    IsDirectory = i.IsDirectory,
                    Size = i.IsDirectory ? (long?)null : i.Size,
                    Modified = i.LastModification
                }));
                return 0;
            }

            var table = new CliTable("TYPE", "NAME", "SIZE", "MODIFIED");
            foreach (var i in items)
                table.AddRow(i.IsDirectory ? "dir" : "file", i.Name, i.IsDirectory ? "" : Format.Size(i.Size), Format.Date(i.LastModification));
            table.Render();
            return 0;
        }
    }
}
