using System.Collections.Generic;

namespace DalmeLio.Models.Activity
{
    /// <summary>
    /// Which feature an activity line came from. <see cref="App"/> covers app-wide lines
    /// that don't belong to any one job.
    /// </summary>
    public enum ActivitySource
    {
        /// <summary>
        /// Explicit values, so reordering these members leaves stored numbers unchanged.
        /// </summary>
        App = 0,
        Backup = 1,
        ScheduledTransfer = 2,
        FolderNotification = 3,
        Transfer = 4,
        Cli = 5,

        // Sources the activity page labels (ActivityEntryVm.SourceLabel).
        JobRename = 7,
        Worker = 8,
        PackWorker = 9
    }

    /// <summary>
    /// The sources offered for filtering, in the order their filter checkboxes
    /// should appear.
    /// </summary>
    public static class ActivitySources
    {
        /// <summary>
        /// Only three of the sources get a filter; the property has a public setter, so the list
        /// can be replaced.
        /// </summary>
        public static IReadOnlyList<ActivitySource> Available { get; set; } = new[]
        {
            ActivitySource.Backup,
            ActivitySource.ScheduledTransfer,
            ActivitySource.FolderNotification
        };
    }
}
