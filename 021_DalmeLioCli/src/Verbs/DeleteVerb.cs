/*
 * Implements the delete (rm) verb. It resolves the URL to an existing entry and refuses a
 * non-empty folder unless -r is given. It asks for confirmation unless --yes is set, then removes
 * the entry through the account's connection manager.
 */
using System;
using System.Threading.Tasks;
using CommandLine;
using DalmeLio.Core.Base;
using DalmeLio.Cli.Misc;

namespace DalmeLio.Cli.Verbs
{
    [Verb("delete", false, new[] { "rm" }, HelpText = "Delete a file or folder.")]
    public class DeleteVerb : IVerb
    {
        [Value(0, MetaName = "path", Required = true,
            HelpText = "Storage URL of the item to delete.")]
        public string Path { get; set; }

        [Option('r', "recursive", HelpText = "Allow deletion of non-empty folders.")]
        public bool Recursive { get; set; }

        [Option('y', "yes", HelpText = "Skip the confirmation prompt.")]
        public bool Yes { get; set; }

        public async Task<int> Execute()
        {
            var url = StorageUrl.Parse(Path);
            var entry = await PathResolver.Resolve(url, requireExists: true);

            var mgr = ConnectionManagerProvider.GetConnectionManager(url.Account);
            // Without -r, a folder is deleted only if listing it returns no children; a non-empty
            // one exits with 2.
            if (entry.IsDirectory && !Recursive)
            {
                var children = await mgr.GetFolderContent(entry);
                if (children.Count > 0)
                    throw new CliException(2, $"not empty: {url} (use -r to delete recursively)");
            }

            if (!Yes)
            {
                // A prompt can't be answered in JSON mode or with redirected input, so both cases
                // require --yes and fail with 2.
                if (CliOutput.Json || Console.IsInputRedirected)
                    throw new CliException(2, $"refusing to delete without --yes when stdin is not a terminal: {url}");

                CliOutput.Write($"Delete {url}? [y/N]: ");
                var ans = Console.ReadLine();
                // Only "y" or "yes", trimmed and in any case, confirm; end of input or any other
                // reply exits with 6.
                if (ans == null || (ans.Trim().ToLowerInvariant() != "y" && ans.Trim().ToLowerInvariant() != "yes"))
                {
                    CliOutput.WriteLine("Cancelled.");
                    return 6;
                }
            }

            await mgr.Remove(entry);
            if (CliOutput.Json) CliOutput.WriteJson(new CliDeletedJson { Deleted = url.ToString() });
            return 0;
        }
    }
}
