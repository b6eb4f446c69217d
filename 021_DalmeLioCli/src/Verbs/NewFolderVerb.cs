using System.Linq;
using System.Threading.Tasks;
using CommandLine;
using DalmeLio.Core.Base;
using DalmeLio.Cli.Misc;

namespace DalmeLio.Cli.Verbs
{
    /// <summary>
    /// Creates the last folder of the path; its parent must exist and the name must be free.
    /// </summary>
    [Verb("mkdir", HelpText = "Create a folder.")]
    public class NewFolderVerb : IVerb
    {
        [Value(0, MetaName = "path", Required = true, HelpText = "Storage URL of the new folder.")]
        public string Path { get; set; }

        public async Task<int> Execute()
        {
            var url = StorageUrl.Parse(Path);
            // Only the last segment is created. The parent has to exist already.
            var (parentUrl, name) = url.Split();
            var parent = await PathResolver.Resolve(parentUrl, requireExists: true);
            if (!parent.IsDirectory)
                throw new CliException(2, $"not a folder: {parentUrl}");

            var manager = url.Account.GetConnectionManager();
            // The name is compared exactly, so one that differs only in case passes this check.
            if ((await manager.GetFolderContent(parent)).Any(i => i.Name == name))
                throw new CliException(2, $"already exists: {url}");
            // The account's own name rules run after the existence check. Their message is shown
            // as returned.
            var error = ApiProvider.GetApi(url.Account).ValidateItemName(name);
            if (!string.IsNullOrEmpty(error))
                throw new CliException(2, error);

            await manager.CreateDirectory(name, parent);
            // Text mode prints nothing on success.
            if (CliOutput.Json) CliOutput.WriteJson(new CliCreatedJson { Created = url.ToString() });
            return 0;
        }
    }
}
