/*
 * Records one run of a scheduled transfer: timing, status, error text and size, which source items
 * it used or found missing, skipped files, and counts of replaced and skipped existing targets.
 */
using System;
using System.Collections.Generic;

namespace DalmeLio.Models.ScheduledTransfer
{
    public class ScheduledTransferRun
    {
        public string Id { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset? EndTime { get; set; }

        public ScheduledTransferRunStatus Status { get; set; }

        public string ErrorMsg { get; set; }

        public long? TransferSize { get; set; }

        public List<string> SourceItemNames { get; set; }

        public List<string> MissingSourceItems { get; set; }

        public List<string> SkippedFiles { get; set; }

        /// <summary>
        /// A count only, while SkippedFiles above keeps names.
        /// </summary>
        public int ReplacedCount { get; set; }

        public int SkippedExistingCount { get; set; }
    }
}
