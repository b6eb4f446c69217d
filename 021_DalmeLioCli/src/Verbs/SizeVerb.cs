using System.Threading.Tasks;
using CommandLine;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Cli.Misc;

namespace DalmeLio.Cli.Verbs
{
    /// <summary>
    /// Adds up the size of a file, or of everything under a folder.
    /// </summary>
    [Verb("size", false, new[] { "du" }, HelpText = "Show the total size of a file or folder.")]
    public class SizeVerb : IVerb
    {
        [Value(0, MetaName = "path", Required = true, HelpText = "Storage URL of a file or folder.")]
        public string Path { get; set; }

        public async Task<int> Execute()
        {
            var url = StorageUrl.Parse(Path);
            var entry = await PathResolver.Resolve(url, requireExists: true);
            // The totals start at zero and Add fills them in place.
            var total = new CliSizeJson { Path = url.ToString() };
            if (entry.IsDirectory)
                await Add(url.Account.GetConnectionManager(), entry, total);
            else
            {
                // A single file counts as one file and no folders.
                total.Bytes = entry.Size;
                total.Files = 1;
            }

            if (CliOutput.Json)
                CliOutput.WriteJson(total);
            else
                CliOutput.WriteLine($"{Format.Size(total.Bytes)} ({total.Bytes:N0} bytes) in {total.Files} file(s), {total.Folders} folder(s)");
            return 0;
        }

        private static async Task Add(ConnectionManagerBase manager, FileEntryBase folder, CliSizeJson total)
        {
            foreach (var item in await manager.GetFolderContent(folder))
            {
                if (item.IsDirectory)
                {
                    // Example: a.txt (10 bytes) plus sub/b.txt (5 bytes) gives 15 bytes, 2 files
                    // and 1 folder.
                    total.Folders++;
                    await Add(manager, item, total);
                }
                else
                {
                    total.Files++;
                    total.Bytes += item.Size;
                }
            }
        }
    }
}
