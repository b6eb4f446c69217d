/*
 * Options for the download verb, whose single positional target path is required, so parsing fails
 * when it is absent.
 */
using CommandLine;
using DalmeLio.ViewModels;

namespace DalmeLio.Services.CommandLine
{
    [Verb("download", HelpText = "Opens file/folder select dialog and downloads selected files into specified local folder")]
    public class DownloadModeArgs : CommonArgs
    {
        [Value(0, Required = true, HelpText = "Target path on local PC")]
        public string? TargetPath { get; set; }
    }
}
