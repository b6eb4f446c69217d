using System.Collections.Generic;

namespace DalmeLio.Browser.Misc
{
    /// <summary>
    /// Files that an app opened from the browser is working on. The clipboard watcher ignores a
    /// clipboard holding one of them, so copying inside such an app offers nothing to paste in the
    /// browser.
    /// </summary>
    public static class App
    {
        public static readonly List<string> RuningApplications = new List<string>();
    }
}
