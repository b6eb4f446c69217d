using System.Collections.Generic;
using CommandLine;
using DalmeLio.Core.Models;

namespace DalmeLio.Models.CommandLineVerbs
{
    /// <summary>
    /// "upload --files a b" or "upload --files-list list.txt" (Explorer's Upload entry): asks for the
    /// target folder and uploads the files there.
    /// </summary>
    [Verb("upload", false, Hidden = true, HelpText = "Uploads selected files or folders")]
    public class UploadVerb : LaunchVerb
    {
        public UploadVerb() : base() {
        }

        /// <summary>
        /// Values are split on whitespace, so a path that contains spaces needs quoting.
        /// </summary>
        [Option("files", HelpText = "List of file or folder paths separated by whitespaces")]
        public IEnumerable<string> Files { get; set; }

        [Option("files-list", HelpText = "File that contains list of files to upload")]
        public string FilesList { get; set; }

        [Option("test-mode", Hidden = true)]
        public bool TestMode { get; set; }
    }
}
