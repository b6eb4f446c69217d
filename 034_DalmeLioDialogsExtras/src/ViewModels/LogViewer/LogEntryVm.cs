namespace DalmeLio.Dialogs.Extras.ViewModels.LogViewer
{
    /// <summary>
    /// One log event as the log viewer shows it; filled once by LogViewerSink and not changed
    /// afterwards.
    /// </summary>
    public class LogEntryVm
    {
        /// <summary>Time of day, e.g. "20:42:17.123".</summary>
        public string Time { get; set; }

        public string Level { get; set; }

        public string Message { get; set; }

        /// <summary>Exception type and message; null without an exception.</summary>
        public string Detail { get; set; }

        /// <summary>The whole exception with its stack trace; null without an exception.</summary>
        public string DetailFull { get; set; }

        public bool HasDetail => !string.IsNullOrEmpty(Detail);
    }
}
