using CommandLine;
using DalmeLio.Core.Models;

namespace DalmeLio.Models.CommandLineVerbs
{
    /// <summary>
    /// "screen-record &lt;file&gt;" (started by DalmeLio.Recording when a recording is done): opens the
    /// screen recording page on the file.
    /// </summary>
    [Verb("screen-record", false, Hidden = true, HelpText = "Opens a screen recording")]
    public class ScreenRecordVerb : LaunchVerb
    {
        public ScreenRecordVerb() : base() {
        }

        [Value(0, Required = true, HelpText = "Screen recording file")]
        public string FilePath { get; set; }
    }
}
