/*
 * Options for the share verb: a --files option that takes several paths at once and a --files-list
 * path to a file naming more entries.
 */
using CommandLine;
using DalmeLio.ViewModels;
using System.Collections.Generic;

namespace DalmeLio.Services.CommandLine
{
    [Verb("share", HelpText = "Shares files or folders automatically")]
    public class ShareModeArgs : CommonArgs
    {
        [Option("files", HelpText = "List of file or folder paths separated by whitespaces")]
        public IEnumerable<string>? Files { get; set; }

        [Option("files-list", HelpText = "File that contains list of files to share")]
        public string? FilesList { get; set; }
    }
}
