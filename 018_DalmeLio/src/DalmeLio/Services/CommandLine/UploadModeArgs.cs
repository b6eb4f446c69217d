/*
 * Options for the upload verb, shaped like the share verb's: a multi-valued --files list of paths
 * and a --files-list file path.
 */
using CommandLine;
using System.Collections.Generic;

namespace DalmeLio.Services.CommandLine
{
    [Verb("upload", HelpText = "Shares selected files or folders")]
    public class UploadModeArgs : CommonArgs
    {
        [Option("files", HelpText = "List of file or folder paths separated by whitespaces")]
        public IEnumerable<string>? Files { get; set; }

        [Option("files-list", HelpText = "File that contains list of files to share")]
        public string? FilesList { get; set; }
    }
}
