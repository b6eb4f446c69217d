using System.Threading.Tasks;
using CommandLine;
using DalmeLio.Cli.Misc;
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Cli.Verbs
{
    /// <summary>
    /// A copy from an account into a local folder.
    /// </summary>
    [Verb("download", false, new[] { "down" }, HelpText = "Download a file or folder into a local folder.")]
    public class DownloadVerb : IVerb
    {
        [Value(0, Required = true, HelpText = "Source URL.", MetaName = "source")]
        public string Source { get; set; }

        [Value(1, Required = true, HelpText = "Local destination folder.", MetaName = "output")]
        public string Output { get; set; }

        [Option('r', "recursive", HelpText = "Allow downloading directories.")]
        public bool Recursive { get; set; }

        public async Task<int> Execute()
        {
            // The source can be any URL; only the destination has to be local.
            var src = StorageUrl.Parse(Source);
            var dst = StorageUrl.Parse(Output);
            // Checked before any transfer starts. Code 2 means bad arguments.
            if (!dst.IsLocal)
                throw new CliException(2, $"download takes a local destination folder: {Output}");
            return await TransferVerbCore.Run(src, dst, Recursive, TransferType.Copy);
        }
    }
}
