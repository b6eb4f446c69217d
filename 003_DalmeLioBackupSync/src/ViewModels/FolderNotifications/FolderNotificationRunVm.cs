/*
 * Presents one FolderNotificationRun for display. Times are formatted in local time, and a missing
 * end time, duration or unknown status shows as "--". The summary prefers the model's own text and
 * otherwise counts changes. The changes text puts each change on its own line.
 */
using System;
using System.Linq;
using DalmeLio.Core.Base;
using DalmeLio.Models.FolderNotification;
using GalaSoft.MvvmLight;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications
{
    public class FolderNotificationRunVm : ViewModelBase
    {
        public FolderNotificationRunVm(FolderNotificationRun model)
        {
            Model = model;
        }

        public DateTimeOffset StartTime => Model.StartTime;
        public string StartTimeStr => DalmeLio.Core.Base.Utils.FormatDate(Model.StartTime.LocalDateTime);

        public DateTimeOffset? EndTime => Model.EndTime;

        public string EndTimeStr => EndTime.HasValue ? DalmeLio.Core.Base.Utils.FormatDate(EndTime.Value.LocalDateTime) : "--";

        /// <summary>
        /// Exists only once the run has ended. For example, a start at 10:00 and an end at 10:05
        /// give five minutes.
        /// </summary>
        public TimeSpan? Duration => EndTime.HasValue ? EndTime.Value - StartTime : default(TimeSpan?);

        public string DurationStr => Duration.HasValue ? DalmeLio.Core.Base.Utils.FormatDuration(Duration.Value) : "--";

        public FolderNotificationRunStatus Status => Model.Status;

        public string StatusStr
        {
            get
            {
                switch (Status)
                {
                    case FolderNotificationRunStatus.InProgress:
                        return "In progress";
                    case FolderNotificationRunStatus.Completed:
                        return "Completed";
                    case FolderNotificationRunStatus.Error:
                        return "Error";
                    case FolderNotificationRunStatus.Interrupted:
                        return "Interrupted";
                    default:
                        // Any status outside the four handled values shows as "--".
                        return "--";
                }
            }
        }

        public string ErrorMsg => Model.ErrorMsg;

        /// <summary>
        /// Null Changes counts as zero.
        /// </summary>
        public int ChangeCount => Model.Changes?.Count ?? 0;

        public string Summary
        {
            get
            {
                if (string.IsNullOrEmpty(Model.Summary))
                {
                    // With no summary stored and three changes, this shows "3 change(s)". With no
                    // changes it shows "--".
                    return ChangeCount > 0 ? $"{ChangeCount} change(s)" : "--";
                }
                return Model.Summary;
            }
        }

        public string ChangesText
        {
            get
            {
                if (Model.Changes != null && Model.Changes.Any())
                {
                    // Each line reads "EventType: EntryName", with the detail added in parentheses
                    // only when it is not empty.
                    return string.Join(Environment.NewLine, Model.Changes.Select(c =>
                        $"{c.EventType}: {c.EntryName}" +
                        (string.IsNullOrEmpty(c.Detail) ? "" : $" ({c.Detail})")));
                }
                return "No changes";
            }
        }

        /// <summary>
        /// Set once in the constructor. Every property is computed from it on read, and none raises
        /// a change.
        /// </summary>
        public FolderNotificationRun Model { get; }
    }
}
