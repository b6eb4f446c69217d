/*
 * Wraps one ScheduledTransferItem for display and editing. Most properties read and write the
 * model directly and raise change notifications for themselves and for the derived values that
 * depend on them. The repeating start time and the one-off date and time are kept in separate
 * editor slots that are combined and written back into the model. Next-launch text, badges and
 * health are computed from the model's schedule and its Runs list, whose first entry the code
 * treats as the most recent. UpdateModel swaps in a new model, re-reads the slots and rebuilds the
 * cached health chips. Those chips are rebuilt only in the constructor and in UpdateModel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using NeatView.Misc;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Utils;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Core.Models;
using DalmeLio.Models.Activity;
using GalaSoft.MvvmLight;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NeatView.Controls;
using DalmeLio.BackupSync.ViewModels.Health;
using DalmeLio.Models.Jobs;
using DalmeLio.Core.Localization;
using CoreUtils = DalmeLio.Core.Base.Utils;
using TransferRunStatus = DalmeLio.Models.ScheduledTransfer.ScheduledTransferRunStatus;


namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer
{
    public class ScheduledTransferItemVm : ViewModelBase
    {
        /// <summary>
        /// Replaced wholesale by UpdateModel. The pass-through properties change this object in
        /// place, so anything else holding the same model instance sees the edits.
        /// </summary>
        private ScheduledTransferItem _model;
        /// <summary>
        /// Only the time of day is kept here; the model holds the full next start moment that the
        /// setter derives from it.
        /// </summary>
        private TimeSpan _scheduleEveryStartingTime;
        /// <summary>
        /// Date half of the one-off schedule. It always holds a bare date, with the time cut off.
        /// </summary>
        private DateTime _scheduleOnDateDate;
        private TimeSpan _scheduleOnDateTime;
        private string _progressDescription;
        private bool _isRightPanelVisible;
        /// <summary>
        /// A cached list that is not recomputed when Runs changes. Only the constructor and
        /// UpdateModel rebuild it.
        /// </summary>
        private List<RunHealthSegmentVm> _healthSegments;

        public ScheduledTransferItemVm(ScheduledTransferItem model)
        {
            // A null model is rejected with a plain Exception before any slot is read.
            _model = model ?? throw new Exception("Cannot be null");
            // _model must already be assigned here, because ReadScheduleSlots writes its default
            // one-off date through _model rather than through its parameter.
            ReadScheduleSlots(model);
            RebuildHealthSegments();
        }

        /// <summary>
        /// Fills the cached editor slots from the model; the constructor and UpdateModel share it.
        /// </summary>
        private void ReadScheduleSlots(ScheduledTransferItem model)
        {
            // The stored start moment is converted to local time and written back, so reading the
            // slots also changes the model.
            if (model.ScheduleEveryStartingTime != null)
            {
                model.ScheduleEveryStartingTime =
                    model.ScheduleEveryStartingTime?.ToLocalTime();
                _scheduleEveryStartingTime = model.ScheduleEveryStartingTime.Value.TimeOfDay;
            }
            // Normalising first means the date and time split below is taken in local time.
            NormalizeOnDate(model);
            if (model.ScheduleOnDate != null)
            {
                _scheduleOnDateDate = model.ScheduleOnDate.Value.Date;
                _scheduleOnDateTime = model.ScheduleOnDate.Value.TimeOfDay;
            }
            else
            {
                // With no one-off date, it defaults to one hour from now with seconds dropped. For
                // example, 14:37:52 gives today at 15:37, and 23:30 gives tomorrow at 00:30.
                var defaultDate = DateTime.Now.AddHours(1);
                _scheduleOnDateDate = defaultDate.Date;
                _scheduleOnDateTime = new TimeSpan(defaultDate.Hour, defaultDate.Minute, 0);
                // Writing the default back means the model never keeps a null one-off date after
                // this point.
                _model.ScheduleOnDate = CombineOnDate();
            }
        }

        // Technical
        public string Id => _model.Id;

        // Models

        public DateTimeOffset DateAdded => _model.Added;

        /// <summary>
        /// The model's own list, not a copy. The code treats index 0 as the newest run.
        /// </summary>
        public List<ScheduledTransferRun> Runs => _model.Runs;

        /// <summary>
        /// Start time of the run that GetLatestRun picks, or null when there are no runs.
        /// </summary>
        public DateTimeOffset? LastRun => GetLatestRun()?.StartTime;

        public string Name
        {
            get { return _model.Name; }
            set
            {
                // The guard suppresses redundant notifications. List and folder values fall back
                // to reference equality unless their types override Equals, so reassigning the
                // same list after changing it raises nothing.
                if (Equals(value, _model.Name)) return;
                _model.Name = value;
                RaisePropertyChanged();
            }
        }
        public List<FileEntryBase> SourceItems
        {
            get { return _model.SourceItems; }
            set
            {
                if (Equals(value, _model.SourceItems)) return;
                _model.SourceItems = value;
                RaisePropertyChanged();
            }
        }

        public FileEntryBase TargetFolder
        {
            get { return _model.TargetFolder; }
            set
            {
                if (Equals(value, _model.TargetFolder)) return;
                _model.TargetFolder = value;
                RaisePropertyChanged();
                // TargetLogo is derived from TargetFolder, so it is notified as well.
                RaisePropertyChanged(nameof(TargetLogo));
            }
        }

        public FileEntryBase TargetParentFolder
        {
            get { return _model.TargetParentFolder; }
            set
            {
                if (Equals(value, _model.TargetParentFolder)) return;
                _model.TargetParentFolder = value;
                RaisePropertyChanged();
            }
        }

        public FileEntryBase SourceParentFolder
        {
            get { return _model.SourceParentFolder; }
            set
            {
                if (Equals(value, _model.SourceParentFolder)) return;
                _model.SourceParentFolder = value;
                RaisePropertyChanged();
            }
        }
        public bool IsCompressionEnabled
        {
            get { return _model.IsCompressionEnabled; }
            set
            {
                if (Equals(value, _model.IsCompressionEnabled)) return;
                _model.IsCompressionEnabled = value;
                RaisePropertyChanged();
            }
        }
        public int ZipProtectionLevel
        {
            get { return _model.ZipProtectionLevel; }
            set
            {
                if (Equals(value, _model.ZipProtectionLevel)) return;
                _model.ZipProtectionLevel = value;
                RaisePropertyChanged();
            }
        }
        public int ZipCompressionLevel
        {
            get { return _model.ZipCompressionLevel; }
            set
            {
                if (Equals(value, _model.ZipCompressionLevel)) return;
                _model.ZipCompressionLevel = value;
                RaisePropertyChanged();
            }
        }

        public string ZipPassword
        {
            get { return _model.ZipPassword; }
            set
            {
                if (Equals(value, _model.ZipPassword)) return;
                _model.ZipPassword = value;
                RaisePropertyChanged();
            }
        }

        public bool ZipPasswordProtectionEnabled
        {
            get { return _model.ZipPasswordProtectionEnabled; }
            set
            {
                if (Equals(value, _model.ZipPasswordProtectionEnabled)) return;
                _model.ZipPasswordProtectionEnabled = value;
                RaisePropertyChanged();
            }
        }

        public ScheduledTransferStatus Status
        {
            get { return _model.Status; }
            set
            {
                if (Equals(value, _model.Status)) return;
                _model.Status = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => Status);
                // These derived flags and badge values all read Status, so bound views are told to
                // re-read them.
                RaisePropertyChanged(() => IsRunning);
                RaisePropertyChanged(() => IsFinishedOneOff);
                RaisePropertyChanged(() => ShowNextRunBadge);
                RaisePropertyChanged(() => FinishedStatusText);
                RaisePropertyChanged(() => FinishedStatusColor);
            }
        }

        public bool IsPaused => Status == ScheduledTransferStatus.Paused;

        public bool IsRunning => Status == ScheduledTransferStatus.Running;

        // True when the row should render a status badge on the right.
        public bool HasBadge => Status == ScheduledTransferStatus.Running
                              || Status == ScheduledTransferStatus.Paused
                              || ShowNextRunBadge
                              || IsFinishedOneOff;


        /// <summary>
        /// Status of the latest run, or null when there is none.
        /// </summary>
        public ScheduledTransferRunStatus? ScheduledTransferRunStatus => GetLatestRun()?.Status;

        // Coarse job health derived from recent runs - feeds the health pillar
        // and the sorting controls.
        public RunHealth Health => RunHealthCalculator.Calculate(Runs?.Select(r => ToOutcome(r.Status)), IsPaused);

        // Tooltip for the coarse health pillar.
        public string HealthTooltip
        {
            get
            {
                // Health is recalculated from all runs on every read. Nothing caches it.
                switch (Health)
                {
                    case RunHealth.Healthy: return Loc.Get("Common.Health.Healthy");
                    case RunHealth.Warning: return Loc.Get("Common.Health.Warning");
                    case RunHealth.Failed: return Loc.Get("Common.Health.Failed");
                    case RunHealth.Paused: return Loc.Get("Common.Health.Paused");
                    // Also covers any value not listed above.
                    default: return Loc.Get("Common.Health.NeverRun");
                }
            }
        }

        // Per-run health chips for the tile - oldest run first (left) to newest
        // (right).
        public List<RunHealthSegmentVm> HealthSegments => _healthSegments;

        public LaunchType LaunchType
        {
            get { return _model.LaunchType; }
            set
            {
                // LaunchType is an input to the next-launch calculation, hence the extra
                // notifications.
                if (Equals(value, _model.LaunchType)) return;
                _model.LaunchType = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
                RaisePropertyChanged(() => NextLaunchText);
            }
        }

        public ScheduleType ScheduleType
        {
            get { return _model.ScheduleType; }
            set
            {
                if (Equals(value, _model.ScheduleType)) return;
                _model.ScheduleType = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
                RaisePropertyChanged(() => NextLaunchText);
            }
        }

        public string LaunchTriggerStr => ScheduledTransferHelper.GetLaunchTriggerString(_model);

        public string LastRunText
        {
            get
            {
                // The latest start time is shown in local time, using the "no run" text when there
                // is none.
                return LastRun == null
                    ? Loc.Get("Backup.Main.LastRun.NoRun")
                    : Loc.Get("Backup.Main.LastRun.LastRun",
                          CoreUtils.FormatDate(LastRun.Value.LocalDateTime));
            }
        }

        public string LastRunFacts
        {
            get
            {
                var run = GetLatestRun();
                // Transfer facts are shown only when the latest run fully succeeded. Any other
                // status, or no run, gives null.
                return run != null && run.Status == TransferRunStatus.Success
                    ? RunHealthSegmentVm.FormatFacts(run.TransferSize, run.StartTime, run.EndTime)
                    : null;
            }
        }

        /// <summary>
        /// Numeric sort key derived from the same Health value the pillar shows.
        /// </summary>
        public int HealthSortOrder => RunHealthCalculator.Severity(Health);

        // Tells the list to re-read every baked string after a language switch.
        public void RaiseLocalizedTextChanged()
        {
            // Only these four are re-raised; other text is re-read only when its own notifications
            // fire.
            RaisePropertyChanged(() => HealthTooltip);
            RaisePropertyChanged(() => LastRunText);
            RaisePropertyChanged(() => LaunchTriggerStr);
            RaisePropertyChanged(() => FinishedStatusText);
        }

        public TimeSpan ScheduleDailyAt
        {
            get { return _model.ScheduleDailyAt; }
            set
            {
                if (Equals(value, _model.ScheduleDailyAt)) return;
                _model.ScheduleDailyAt = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
                RaisePropertyChanged(() => NextLaunchText);
            }
        }

        public TimeSpan ScheduleWeeklyAt
        {
            get { return _model.ScheduleWeeklyAt; }
            set
            {
                if (Equals(value, _model.ScheduleWeeklyAt)) return;
                _model.ScheduleWeeklyAt = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
                RaisePropertyChanged(() => NextLaunchText);
            }
        }

        public TimeSpan ScheduleEvery
        {
            get { return _model.ScheduleEvery; }
            set
            {
                if (Equals(value, _model.ScheduleEvery)) return;
                _model.ScheduleEvery = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
                RaisePropertyChanged(() => NextLaunchText);
                // Changing the interval also resets the start time to now plus one interval,
                // routed through the ScheduleEveryStartingTime setter. At 10:15, 2h gives today at
                // 12:15. 20h gives 06:15, which is already past today, so it becomes tomorrow. 25h
                // keeps only the time of day, 11:15 today.
                var startAt = DateTime.Now;
                startAt = startAt.Add(value);
                ScheduleEveryStartingTime = startAt.TimeOfDay;
            }
        }

        public string ScheduleWeeklyDays
        {
            get { return _model.ScheduleWeeklyDays; }
            set
            {
                if (Equals(value, _model.ScheduleWeeklyDays)) return;
                _model.ScheduleWeeklyDays = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
                RaisePropertyChanged(() => NextLaunchText);
            }
        }

        public MissedRunPolicyType MissedRunPolicy
        {
            get { return _model.MissedRunPolicy; }
            set
            {
                if (Equals(value, _model.MissedRunPolicy)) return;
                _model.MissedRunPolicy = value;
                RaisePropertyChanged();
            }
        }

        public OnTargetFileExistsAction OnTargetFileExists
        {
            get { return _model.OnTargetFileExists; }
            set
            {
                if (Equals(value, _model.OnTargetFileExists)) return;
                _model.OnTargetFileExists = value;
                RaisePropertyChanged();
            }
        }

        public TimeSpan ScheduleEveryStartingTime
        {
            get { return _scheduleEveryStartingTime; }
            set
            {
                if (Equals(value, _scheduleEveryStartingTime)) return;
                _scheduleEveryStartingTime = value;
                // The chosen time is placed today if that is still strictly in the future,
                // otherwise tomorrow. At 09:00, a value of 08:30 gives tomorrow at 08:30, while
                // 09:30 gives today.
                var todayAt = (DateTime.Now.Date).Add(value);
                _model.ScheduleEveryStartingTime = todayAt > DateTime.Now
                    ? todayAt
                    : todayAt.AddDays(1);
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
                RaisePropertyChanged(() => NextLaunchText);
            }
        }

        // Backing-then-into-model properties for the OneOff schedule. The
        // model field is `ScheduleOnDate` (combined DateTime, local kind), but
        // the date and the time are edited independently, so the VM keeps two
        // slots and combines on commit.
        public DateTime ScheduleOnDateDate
        {
            get { return _scheduleOnDateDate; }
            set
            {
                // Only the date part is compared and stored, so a time carried on the incoming
                // value is ignored.
                if (value.Date == _scheduleOnDateDate) return;
                _scheduleOnDateDate = value.Date;
                _model.ScheduleOnDate = CombineOnDate();
                RaisePropertyChanged();
                RaisePropertyChanged(() => ScheduleOnDateText);
                RaisePropertyChanged(() => NextLaunch);
                RaisePropertyChanged(() => NextLaunchText);
            }
        }

        /// <summary>
        /// Time half of the one-off schedule. Each change is combined with the date slot and
        /// written to the model at once.
        /// </summary>
        public TimeSpan ScheduleOnDateTime
        {
            get { return _scheduleOnDateTime; }
            set
            {
                if (value == _scheduleOnDateTime) return;
                _scheduleOnDateTime = value;
                _model.ScheduleOnDate = CombineOnDate();
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
                RaisePropertyChanged(() => NextLaunchText);
            }
        }

        private DateTime CombineOnDate()
        {
            // Tagging the result as local keeps later ToLocalTime calls from shifting it again.
            return DateTime.SpecifyKind(_scheduleOnDateDate.Date.Add(_scheduleOnDateTime), DateTimeKind.Local);
        }

        // Pre-normalise the model's OneOff timestamp into local time.
        private static void NormalizeOnDate(ScheduledTransferItem model)
        {
            // A null model is ignored here, though the caller has already read from it.
            if (model == null) return;
            if (model.ScheduleOnDate != null)
            {
                // The model is changed in place, replacing its value with the local-time form.
                model.ScheduleOnDate = model.ScheduleOnDate.Value.ToLocalTime();
            }
        }

        // Date-only display string for the "one off" row.
        public string ScheduleOnDateText => ScheduleOnDateDate.ToString("ddd, MMM d, yyyy", Loc.Culture);

        // The moment the job next runs, or null if there is none.
        public DateTime? NextLaunch
        {
            get
            {
                try
                {
                    // Any exception from the calculation becomes null, so the row shows no next
                    // launch instead of failing.
                    return ScheduledTransferHelper.CalculateNextLaunch(_model, null);
                }
                catch (Exception)
                {
                    // Malformed schedule values shouldn't break the row UI.
                    return null;
                }
            }
        }

        public string NextLaunchText
        {
            get
            {
                var next = NextLaunch;
                if (next is null) return null;

                // Difference from the current local clock, so the text changes as time passes and
                // needs RefreshNextLaunchText to update.
                var diff = next.Value - DateTime.Now;
                // A moment already passed is shown as a plain date instead of a countdown.
                if (diff.TotalSeconds < 0) return CoreUtils.FormatDate(next);
                // Per-day schedules are exact-moment countdowns; show the wall-clock only.
                if (ScheduleType != ScheduleType.Every && diff.TotalHours >= 24) return CoreUtils.FormatDate(next);

                // Both branches truncate, so 59.9 seconds reads as 59 and 4m50s reads as 4
                // minutes.
                if (diff.TotalSeconds < 60) return Loc.Get("Common.Relative.InSec", (int)diff.TotalSeconds);
                if (diff.TotalMinutes < 60) return Loc.Get("Common.Relative.InMin", (int)diff.TotalMinutes);

                var hrs = (int)diff.TotalHours;
                // Only the minutes component of the difference. For example, 1h59m30s gives hours
                // 1 and minutes 59. 3h00m40s gives minutes 0 and the whole-hours text. An Every
                // schedule 26h05m away gives hours 26 and minutes 5.
                var mins = diff.Minutes;
                return mins == 0
                    ? (hrs == 1 ? Loc.Get("Common.Relative.InHour") : Loc.Get("Common.Relative.InHrs", hrs))
                    : Loc.Get("Common.Relative.InHrsMin", hrs, mins);
            }
        }

        /// <summary>
        /// An idle, automatic-only one-off whose calculation returns no further launch is treated
        /// as finished.
        /// </summary>
        public bool IsFinishedOneOff =>
            Status == ScheduledTransferStatus.None
            && LaunchType == LaunchType.AutomaticOnly
            && ScheduleType == ScheduleType.OneOff
            && NextLaunch == null;

        /// <summary>
        /// The next-run badge appears for idle automatic-only jobs of any schedule type that still
        /// have a next launch.
        /// </summary>
        public bool ShowNextRunBadge
        {
            get
            {
                return Status == ScheduledTransferStatus.None
                    && LaunchType == LaunchType.AutomaticOnly
                    && NextLaunch != null;
            }
        }

        public string FinishedStatusText
        {
            get
            {
                // Text follows the latest run's status. InProgress, no runs and any unlisted
                // status all fall to "not run".
                switch (GetLatestRun()?.Status)
                {
                    case TransferRunStatus.Success: return Loc.Get("ScheduledTransfer.Main.Badge.Completed");
                    case TransferRunStatus.SuccessWithErrors: return Loc.Get("ScheduledTransfer.Main.Badge.CompletedWithErrors");
                    case TransferRunStatus.Error: return Loc.Get("ScheduledTransfer.Main.Badge.Failed");
                    case TransferRunStatus.Interrupted: return Loc.Get("ScheduledTransfer.Main.Badge.Interrupted");
                    default: return Loc.Get("ScheduledTransfer.Main.Badge.NotRun");
                }
            }
        }

        public BadgeColor FinishedStatusColor
        {
            get
            {
                switch (GetLatestRun()?.Status)
                {
                    // Colours mirror the text cases above: success is green-style Success, partial
                    // success and interruption are Caution, and errors are Danger.
                    case TransferRunStatus.Success: return BadgeColor.Success;
                    case TransferRunStatus.SuccessWithErrors: return BadgeColor.Caution;
                    case TransferRunStatus.Error: return BadgeColor.Danger;
                    case TransferRunStatus.Interrupted: return BadgeColor.Caution;
                    default: return BadgeColor.Primary;
                }
            }
        }

        // View states
        public string ProgressDescription
        {
            get { return _progressDescription; }
            set
            {
                // A null incoming value makes the comparison non-true, so assigning null always
                // raises, even when the field is already null.
                if (value?.Equals(_progressDescription) == true) return;
                _progressDescription = value;
                RaisePropertyChanged();
            }
        }

        public ScheduledTransferItem Model => _model;
        /// <summary>
        /// Every read builds a new button model from the current source items.
        /// </summary>
        public ItemButtonViewModel SourceItemsButtonViewModel => new ItemButtonViewModel(SourceItems, SourceParentFolder).BuildUp();

        /// <summary>
        /// Null when there is no target folder or the account provider returns no match for its
        /// account id.
        /// </summary>
        public string TargetLogo => TargetFolder != null ? AccountsProvider.Instance.Get(TargetFolder.AccountId)?.SmallLogoResourcePath : null;
        public ItemButtonViewModel TargetFolderButtonViewModel => new ItemButtonViewModel(TargetFolder, TargetParentFolder).BuildUp();

        public bool IsRightPanelVisible
        {
            get { return _isRightPanelVisible; }
            set
            {
                if (value == _isRightPanelVisible) return;
                _isRightPanelVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each read creates a new command. After a 500 ms delay the panel is hidden only if the
        /// control that raised the event is a ContentControl and the pointer is no longer over it.
        /// </summary>
        public ICommand HidePanelCommand => new DelegateCommand<RoutedEventArgs>(async (a) =>
            {
                await Task.Delay(500);
                if (!(a.OriginalSource is ContentControl c)) return;
                if (!c.IsMouseOver) IsRightPanelVisible = false;
            });

        public void UpdateModel(ScheduledTransferItem obj)
        {
            // The incoming model is normalised to local time and the cached editor slots are
            // refreshed from it, the same as in the constructor.
            _model = obj;
            // The new model is already in _model, which ReadScheduleSlots relies on for its
            // default one-off date.
            ReadScheduleSlots(obj);
            RebuildHealthSegments();
            // An empty property name tells bindings that every property may have changed.
            RaisePropertyChanged(string.Empty);
            // Command availability is re-queried through GuiUtils.Invoke, because schedule and
            // status changes can enable or disable commands.
            GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested);
        }

        // The most recent run outcomes, oldest first, for the health chips.
        // Running runs are excluded - they are in flight, not outcomes yet.
        private void RebuildHealthSegments()
        {
            // Runs are taken from the front, which the code treats as newest first. In-flight and
            // unmapped statuses are skipped, and at most HistoryLength outcomes are kept.
            var recent = _model.Runs
                             ?.Where(r => ToOutcome(r.Status) != RunOutcome.Running
                                          && ToOutcome(r.Status) != RunOutcome.Unknown)
                             .Take(RunHealthCalculator.HistoryLength)
                             .ToList();

            // Below the minimum run count an empty list is stored instead of null, so the tile
            // shows no chips instead of a partial history.
            if (recent == null || recent.Count < RunHealthCalculator.MinRunsForHistory)
            {
                _healthSegments = new List<RunHealthSegmentVm>();
                return;
            }

            // Reversed so the oldest kept run comes first and appears on the left.
            recent.Reverse();
            _healthSegments = recent
                              .Select(r => new RunHealthSegmentVm(ToOutcome(r.Status),
                                                 r.StartTime,
                                                 r.EndTime,
                                                 r.TransferSize,
                                                 r.ErrorMsg,
                                                 ActivitySource.ScheduledTransfer,
                                                 Id,
                                                 Name,
                                                 r.Id))
                              .ToList();
        }

        /// <summary>
        /// Maps stored run statuses onto the shared outcome scale. Interrupted counts as Canceled,
        /// InProgress as Running, and anything else as Unknown, which the health chips leave out.
        /// </summary>
        private static RunOutcome ToOutcome(ScheduledTransferRunStatus status)
        {
            switch (status)
            {
                case TransferRunStatus.Success: return RunOutcome.Success;
                case TransferRunStatus.SuccessWithErrors: return RunOutcome.PartialSuccess;
                case TransferRunStatus.Error: return RunOutcome.Error;
                case TransferRunStatus.Interrupted: return RunOutcome.Canceled;
                case TransferRunStatus.InProgress: return RunOutcome.Running;
                default: return RunOutcome.Unknown;
            }
        }

        //--------------------------
        // Methods
        //---------------------------
        
        public void RefreshNextLaunchText()
        {
            // The countdown depends on the clock, not on any model change, so a caller must invoke
            // this repeatedly for the text to tick.
            RaisePropertyChanged(() => NextLaunchText);
        }

        public ScheduledTransferRun GetLatestRun()
        {
            // The first entry is treated as the latest. A null or empty Runs list gives null.
            return Model.Runs?.FirstOrDefault();
        }
    }
}
