/*
 * Declares the hidden "share" verb that the CommandLine parser fills from the arguments; neither
 * --files nor --files-list is marked Required, so the verb parses with either, both or neither
 * given.
 */
using System.Collections.Generic;
using CommandLine;
using DalmeLio.Core.Models;

namespace DalmeLio.Models.CommandLineVerbs
{
    /// <summary>
    /// "share --files a b" or "share --files-list list.txt" (Explorer's Quick Share entry).
    /// </summary>
    [Verb("share", false, Hidden = true, HelpText = "Shares files or folders automatically")]
    public class ShareVerb : LaunchVerb
    {
        public ShareVerb() : base() {
        }

        /// <summary>
        /// Every whitespace-separated value after --files, up to the next option, is collected into
        /// this sequence.
        /// </summary>
        [Option("files", HelpText = "List of file or folder paths separated by whitespaces")]
        public IEnumerable<string> Files { get; set; }

        [Option("files-list", HelpText = "File that contains list of files to share")]
        public string FilesList { get; set; }

        [Option("test-mode", Hidden = true)]
        public bool TestMode { get; set; }
    }
}
