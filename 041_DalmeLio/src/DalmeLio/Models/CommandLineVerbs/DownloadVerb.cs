using CommandLine;
using DalmeLio.Core.Models;

namespace DalmeLio.Models.CommandLineVerbs
{
    /// <summary>
    /// "download &lt;dir&gt;" (Explorer's Download here entry): picks remote items and downloads them
    /// into the local folder. The target folder is mandatory, so parsing fails without it.
    /// </summary>
    [Verb("download", false, Hidden = true, HelpText = "Opens file/folder select dialog and downloads selected files into specified local folder")]
    public class DownloadVerb : LaunchVerb
    {
        public DownloadVerb() : base() {
        }

        [Value(0, Required = true, HelpText = "Target path on local PC")]
        public string TargetPath { get; set; }

        [Option("test-mode", Hidden = true)]
        public bool TestMode { get; set; }
    }
}
