using System.Threading.Tasks;
using CommandLine;
using DalmeLio.Cli.Misc;
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Cli.Verbs
{
    /// <summary>
    /// A copy from a local path into a folder of an account.
    /// </summary>
    [Verb("upload", false, new[] { "up" }, HelpText = "Upload a local file or folder into a storage folder.")]
    public class UploadVerb : IVerb
    {
        [Value(0, Required = true, HelpText = "Local file or folder.", MetaName = "source")]
        public string Source { get; set; }

        [Value(1, Required = true, HelpText = "Destination folder URL.", MetaName = "target")]
        public string Target { get; set; }

        [Option('r', "recursive", HelpText = "Allow uploading directories.")]
        public bool Recursive { get; set; }

        public async Task<int> Execute()
        {
            var src = StorageUrl.Parse(Source);
            // The source is checked before the target is parsed, so a bad source is reported
            // first.
            if (!src.IsLocal)
                throw new CliException(2, $"upload takes a local source: {Source}");
            var dst = StorageUrl.Parse(Target);
            // The target is not checked for being remote here.
            return await TransferVerbCore.Run(src, dst, Recursive, TransferType.Copy);
        }
    }
}
