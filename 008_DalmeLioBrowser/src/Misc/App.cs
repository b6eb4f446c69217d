using System;
using System.Collections.Generic;
using System.IO;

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

        /// <summary>
        /// The name the local-app plug-in gives Windows' Notepad (its program path): the apps
        /// manager never picks it by default.
        /// </summary>
        public static readonly string NotepadWinAppName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "notepad.exe");
    }
}
