using System;

namespace DalmeLio.Models.Activity
{
    /// <summary>
    /// One line of the unified Activity Log: where it came from (<see cref="Source"/>), how bad
    /// it is (<see cref="Severity"/>), which job it is about (<see cref="SourceId"/>), when
    /// (<see cref="Timestamp"/>) and how it was grouped (<see cref="CorrelationId"/>).
    /// </summary>
    [Serializable]
    public class ActivityEntry
    {
        public string Id { get; set; }

        /// <summary>
        /// Compared directly against ActivityQuery.Since, with no conversion of time zone or Kind.
        /// </summary>
        public DateTime Timestamp { get; set; }

        public ActivitySeverity Severity { get; set; }

        public ActivitySource Source { get; set; }

        /// <summary>
        /// The id of the job this is about (a Backup item id, a FolderNotification item id...).
        /// </summary>
        public string SourceId { get; set; }

        /// <summary>
        /// The job's display name as it was at the time of the entry, so deleting the job
        /// later doesn't blank its history out.
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// Groups every entry of one run: the run's own id. A job's lifecycle lines (started,
        /// deleted...) carry the job id instead, so they never collide with a run grouping.
        /// </summary>
        public string CorrelationId { get; set; }

        /// <summary>
        /// Breaks ties between entries that share a <see cref="Timestamp"/> so the
        /// newest-first display order stays deterministic instead of depending on store
        /// iteration order.
        /// </summary>
        public long Ordinal { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Plain text, no markup. Shown truncated in the entry's one-line row.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Optional multi-line body (an engine log excerpt, an error message...); empty when
        /// the entry has no more to say than <see cref="Message"/>.
        /// </summary>
        public string Detail { get; set; }
    }
}
