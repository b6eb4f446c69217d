/*
 * Wraps one ScheduledTransferRun model for display, exposing its raw values next to string forms
 * ready for binding. A missing end time, duration, size, status text or item list is shown as
 * "--". The Has* flags tell the view which detail sections have content, and the conflict strings
 * combine the replaced and skipped counts with the skipped-file names. Every value is computed
 * from Model on each read.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer
{
    public class ScheduledTransferRunVm : GalaSoft.MvvmLight.ViewModelBase
    {
        #region Construction

        public ScheduledTransferRunVm(ScheduledTransferRun model)
        {
            Model = model;
        }

        #endregion

        #region Public

        #region StartTime

        public System.DateTimeOffset StartTime => Model.StartTime;

        public string StartTimeStr => DalmeLio.Core.Base.Utils.FormatDate(Model.StartTime.LocalDateTime);

        #endregion StartTime

        #region EndTime

        public System.DateTimeOffset? EndTime => Model.EndTime;

        /// <summary>
        /// A run without an end time, such as one still in progress, shows "--".
        /// </summary>
        public string EndTimeStr => EndTime.HasValue ? DalmeLio.Core.Base.Utils.FormatDate(EndTime.Value.LocalDateTime) : "--";

        #endregion EndTime

        #region Duration

        /// <summary>
        /// Null until the run has an end time; for a start of 10:00 and an end of 10:05 on the same
        /// offset it gives five minutes.
        /// </summary>
        public System.TimeSpan? Duration => EndTime.HasValue ? EndTime.Value - StartTime : null;

        public string DurationStr => Duration.HasValue ? DalmeLio.Core.Base.Utils.FormatDuration(Duration.Value) : "--";

        #endregion Duration

        #region Status

        public ScheduledTransferRunStatus Status => Model.Status;

        /// <summary>
        /// Status values without a case below, including ones added to the enum later, show as
        /// "--".
        /// </summary>
        public string StatusStr
        {
            get
            {
                switch (Status)
                {
                    case ScheduledTransferRunStatus.InProgress:
                        return "In progress";
                    case ScheduledTransferRunStatus.Success:
                        return "Success";
                    case ScheduledTransferRunStatus.SuccessWithErrors:
                        return "Success (with errors)";
                    case ScheduledTransferRunStatus.Error:
                        return "Error";
                    case ScheduledTransferRunStatus.Interrupted:
                        return "Interrupted";
                    default:
                        return "--";
                }
            }
        }

        #endregion Status

        #region Error

        public string ErrorMsg => Model.ErrorMsg;

        #endregion Error

        #region Size

        public long? TransferSize => Model.TransferSize;

        public string TransferSizeStr => TransferSize.HasValue ? CommonHelper.FormatSize(TransferSize.Value) : "--";

        #endregion Size

        #region Conflicts

        public int ReplacedCount => Model.ReplacedCount;

        public int SkippedExistingCount => Model.SkippedExistingCount;

        /// <summary>
        /// True when at least one details section has something to show: source items, missing
        /// items, skipped files or a conflict count.
        /// </summary>
        public bool HasDetails => HasSourceItems || HasMissing || HasSkipped || HasConflictSummary;

        public bool HasSourceItems => Model.SourceItemNames != null && Model.SourceItemNames.Count > 0;

        public bool HasMissing => Model.MissingSourceItems != null && Model.MissingSourceItems.Count > 0;

        public bool HasSkipped => Model.SkippedFiles != null && Model.SkippedFiles.Count > 0;

        public bool HasConflictSummary => ReplacedCount > 0 || SkippedExistingCount > 0;

        /// <summary>
        /// A null list shows "--", but an empty list joins to an empty string.
        /// </summary>
        public string SourceItemsStr => Model.SourceItemNames == null ? "--" : string.Join(", ", Model.SourceItemNames);

        public string MissingItemsStr => Model.MissingSourceItems == null ? "--" : string.Join(", ", Model.MissingSourceItems);

        public string SkippedFilesStr
        {
            get
            {
                if (Model.SkippedFiles == null || Model.SkippedFiles.Count == 0)
                    return "--";
                // SkippedFiles may hold only some of the skipped names; the rest are counted. For
                // example, 3 names and a SkippedExistingCount of 10 give "a, b, c (+7 more)".
                int shown = Model.SkippedFiles.Count;
                int remaining = SkippedExistingCount - shown;
                string base_ = string.Join(", ", Model.SkippedFiles);
                // If SkippedExistingCount is not above the number of names shown, the suffix is
                // left off and only the names are returned.
                return remaining > 0 ? $"{base_} (+{remaining} more)" : base_;
            }
        }

        public string ConflictSummaryStr
        {
            get
            {
                // Only non-zero counts are listed: 2 replaced and 0 skipped give "2 replaced", and
                // 2 and 4 give "2 replaced, 4 skipped (exists)".
                var parts = new System.Collections.Generic.List<string>();
                if (ReplacedCount > 0)
                    parts.Add($"{ReplacedCount} replaced");
                if (SkippedExistingCount > 0)
                    parts.Add($"{SkippedExistingCount} skipped (exists)");
                return parts.Count > 0 ? string.Join(", ", parts) : "--";
            }
        }

        #endregion Conflicts

        #endregion Public

        #region Model

        public ScheduledTransferRun Model { get; }

        #endregion Model
    }
}
