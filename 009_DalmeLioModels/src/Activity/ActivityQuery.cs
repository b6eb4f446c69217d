using System;
using System.Collections.Generic;

namespace DalmeLio.Models.Activity
{
    /// <summary>
    /// Filters for reading the activity store: one value type every consumer shares
    /// instead of ad hoc parameter lists.
    /// </summary>
    public class ActivityQuery
    {
        /// <summary>
        /// Limits results to these sources; null or empty means every source.
        /// </summary>
        public List<ActivitySource> Sources { get; set; }

        /// <summary>
        /// Limits results to one job instance's entries (its lifecycle lines and every run).
        /// </summary>
        public string SourceId { get; set; }

        /// <summary>
        /// Limits results to one run's entries.
        /// </summary>
        public string CorrelationId { get; set; }

        /// <summary>
        /// Keeps entries at or above this level, relying on the ordering of the enum values.
        /// </summary>
        public ActivitySeverity? MinSeverity { get; set; }

        /// <summary>
        /// Inclusive: an entry stamped exactly at Since is kept.
        /// </summary>
        public DateTime? Since { get; set; }

        /// <summary>
        /// Case-insensitive substring matched against title, message, source name and detail.
        /// </summary>
        public string Search { get; set; }

        /// <summary>
        /// Caps how many results a read returns (the newest ones); 0 or less means no cap.
        /// </summary>
        public int Take { get; set; }

        /// <summary>
        /// Every set filter must pass; a null or empty string filter is ignored, and a null entry
        /// never matches.
        /// </summary>
        public bool Matches(ActivityEntry entry)
        {
            if (entry == null)
            {
                return false;
            }

            if (Sources != null && Sources.Count > 0 && !Sources.Contains(entry.Source))
            {
                return false;
            }

            // Exact, case-sensitive comparison.
            if (!string.IsNullOrEmpty(SourceId) && entry.SourceId != SourceId)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(CorrelationId) && entry.CorrelationId != CorrelationId)
            {
                return false;
            }

            if (MinSeverity.HasValue && entry.Severity < MinSeverity.Value)
            {
                return false;
            }

            if (Since.HasValue && entry.Timestamp < Since.Value)
            {
                return false;
            }

            // A blank or whitespace-only search matches everything that passed the filters above.
            if (string.IsNullOrWhiteSpace(Search))
            {
                return true;
            }

            // One hit in any of the four fields is enough.
            return Contains(entry.Title)
                   || Contains(entry.Message)
                   || Contains(entry.SourceName)
                   || Contains(entry.Detail);
        }

        private bool Contains(string value)
        {
            // Null fields never match.
            return value != null && value.IndexOf(Search, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
