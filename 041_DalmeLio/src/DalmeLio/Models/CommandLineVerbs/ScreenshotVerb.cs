using CommandLine;
using DalmeLio.Core.Models;

namespace DalmeLio.Models.CommandLineVerbs
{
    /// <summary>
    /// "screenshot &lt;file&gt;": opens the screenshot page on the captured image.
    /// </summary>
    [Verb("screenshot", false, Hidden = true, HelpText = "Opens a screenshot")]
    public class ScreenshotVerb : LaunchVerb
    {
        public ScreenshotVerb() : base() {
        }

        [Value(0, Required = true, HelpText = "Screenshot image file")]
        public string FilePath { get; set; }
    }
}
