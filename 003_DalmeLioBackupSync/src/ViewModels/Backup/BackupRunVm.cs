/*
 * Wraps a BackupRun model for display and exposes each raw value next to a formatted string. Dates
 * are converted to local time before formatting. A missing end time, missing transfer size or
 * unrecognised status is shown as "--". The model is fixed at construction, and every value is
 * read from it.
 */
using System;
using DalmeLio.Core.Localization;
using GalaSoft.MvvmLight;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Models.Backup;

namespace DalmeLio.BackupSync.ViewModels.Backup
{
    public class BackupRunVm : ViewModelBase
    {
        public BackupRunVm(BackupRun model)
        {
            Model = model;
        }

        public DateTimeOffset StartTime => Model.StartTime;
        public string StartTimeStr => DalmeLio.Core.Base.Utils.FormatDate(Model.StartTime.LocalDateTime);

        public DateTimeOffset? EndTime => Model.EndTime;
        public string EndTimeStr => EndTime.HasValue ? DalmeLio.Core.Base.Utils.FormatDate(EndTime.Value.LocalDateTime) : "--";

        /// <summary>
        /// Stays null while the run has no end time. For example, a start of 10:00:00 and an end of
        /// 10:05:30 give 00:05:30.
        /// </summary>
        public TimeSpan? Duration => !EndTime.HasValue ? null : EndTime.Value - StartTime;
        public string DurationStr => !Duration.HasValue ? "--" : DalmeLio.Core.Base.Utils.FormatDuration(Duration.Value);

        public BackupRunStatus Status => Model.Status;
        /// <summary>
        /// Any status not listed here, including values added to the enum later, is shown as "--".
        /// </summary>
        public string StatusStr => Status switch
        {
            BackupRunStatus.InProgress => Loc.Get("Common.RunStatus.InProgress"),
            BackupRunStatus.Success => Loc.Get("Common.RunStatus.Success"),
            BackupRunStatus.SuccessWithErrors => Loc.Get("Common.RunStatus.SuccessWithErrors"),
            BackupRunStatus.Error => Loc.Get("Common.RunStatus.Error"),
            BackupRunStatus.Interrupted => Loc.Get("Common.RunStatus.Interrupted"),
            _ => "--"
        };

        public string ErrorMsg => Model.ErrorMsg;

        public long? TransferSize => Model.TransferSize;
        public string TransferSizeStr => TransferSize.HasValue ? CommonHelper.FormatSize(TransferSize.Value) : "--";

        public string FolderName => Model.FolderName;

        public BackupRun Model { get; }
    }
}
