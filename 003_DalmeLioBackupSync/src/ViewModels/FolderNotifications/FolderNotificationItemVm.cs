/*
 * Wraps one FolderNotificationItem model for binding. Most properties read and write the model
 * directly and raise a change only when the new value differs. The schedule setters also raise
 * NextLaunch, so the shown next run is recomputed. The interval's starting time is kept twice: as
 * a local time of day in a field and as a full date on the model. ReadStartingTime syncs the two
 * whenever a model is attached, through the constructor or UpdateModel. UpdateModel swaps in a new
 * model and announces a change to every property. Run-based properties read the first entry of the
 * model's Runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using DalmeLio.BackupSync.Views.FolderNotifications;
using DalmeLio.Core.Base;
using DalmeLio.Core.Dispatcher;
using DalmeLio.Core.Interfaces;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Background;
using DalmeLio.Dialogs;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Models.FolderNotification.BackgroundService;
using DalmeLio.Requests.Services;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using Serilog;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Utils;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications
{
    public class FolderNotificationItemVm : ViewModelBase
    {
        /// <summary>
        /// UpdateModel can replace this, and every forwarding property reads whichever model is
        /// current.
        /// </summary>
        private FolderNotificationItem _model;
        /// <summary>
        /// Holds only the time-of-day part of the model's starting time, so the setter can compare
        /// times and rebuild the full date itself.
        /// </summary>
        private TimeSpan _scheduleEveryStartingTime;
        private string _progressDescription;
        private bool _isRightPanelVisible;

        public FolderNotificationItemVm(FolderNotificationItem model)
        {
            // A null model throws here, so the rest of the class reads _model without null checks.
            _model = model ?? throw new Exception("Cannot be null");
            ReadStartingTime(model);
        }

        /// <summary>
        /// The model's starting time is converted to local time in place, so the model itself is
        /// changed by building this view model or updating it.
        /// </summary>
        private void ReadStartingTime(FolderNotificationItem model)
        {
            if (model.ScheduleEveryStartingTime.HasValue)
            {
                model.ScheduleEveryStartingTime = model.ScheduleEveryStartingTime.Value.ToLocalTime();
            }
            // With no starting time on the model the field becomes zero, which is midnight. A
            // local value of tomorrow 14:30 gives 14:30:00.
            _scheduleEveryStartingTime = model.ScheduleEveryStartingTime?.TimeOfDay ?? default;
        }

        public string Id => _model.Id;
        public DateTimeOffset DateAdded => _model.Added;
        public List<FolderNotificationRun> Runs => _model.Runs;

        /// <summary>
        /// GetLatestRun takes the first element of Runs, not the one with the greatest StartTime.
        /// LastRun is null when Runs is null or empty.
        /// </summary>
        public DateTimeOffset? LastRun => GetLatestRun()?.StartTime;

        public string Name
        {
            get => _model.Name;
            set
            {
                // Writes go straight into the model and notify only on a real change. The other
                // plain forwarding setters below follow the same pattern.
                if (Equals(value, _model.Name)) return;
                _model.Name = value;
                RaisePropertyChanged();
            }
        }

        public FileEntryBase MonitoredFolder
        {
            get => _model.MonitoredFolder;
            set
            {
                if (Equals(value, _model.MonitoredFolder)) return;
                _model.MonitoredFolder = value;
                RaisePropertyChanged();
            }
        }

        public FileEntryBase MonitoredFolderParent
        {
            get => _model.MonitoredFolderParent;
            set
            {
                if (Equals(value, _model.MonitoredFolderParent)) return;
                _model.MonitoredFolderParent = value;
                RaisePropertyChanged();
            }
        }

        public FolderNotificationEventType WatchedEvents
        {
            get => _model.WatchedEvents;
            set
            {
                if (Equals(value, _model.WatchedEvents)) return;
                _model.WatchedEvents = value;
                RaisePropertyChanged();
            }
        }

        public FolderNotificationChannelType Channel
        {
            get => _model.Channel;
            set
            {
                if (Equals(value, _model.Channel)) return;
                _model.Channel = value;
                RaisePropertyChanged();
            }
        }

        public string EmailRecipient
        {
            get => _model.EmailRecipient;
            set
            {
                if (Equals(value, _model.EmailRecipient)) return;
                _model.EmailRecipient = value;
                RaisePropertyChanged();
            }
        }

        public int AlertCooldownMinutes
        {
            get => _model.AlertCooldownMinutes;
            set
            {
                if (Equals(value, _model.AlertCooldownMinutes)) return;
                _model.AlertCooldownMinutes = value;
                RaisePropertyChanged();
            }
        }

        public FolderNotificationStatus Status
        {
            get => _model.Status;
            set
            {
                if (Equals(value, _model.Status)) return;
                _model.Status = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Computed from Status on each read.
        /// </summary>
        public bool IsPaused => Status == FolderNotificationStatus.Paused;

        public FolderNotificationRunStatus? FolderNotificationRunStatus => GetLatestRun()?.Status;

        public FolderNotificationLaunchType LaunchType
        {
            get => _model.LaunchType;
            set
            {
                if (Equals(value, _model.LaunchType)) return;
                _model.LaunchType = value;
                RaisePropertyChanged();
                // The launch type feeds CalculateNextLaunch, so NextLaunch is announced along with
                // it.
                RaisePropertyChanged(() => NextLaunch);
            }
        }

        public FolderNotificationScheduleType ScheduleType
        {
            get => _model.ScheduleType;
            set
            {
                if (Equals(value, _model.ScheduleType)) return;
                _model.ScheduleType = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
            }
        }

        [SuppressMessage("ReSharper.DPA", "DPA0006: Large number of DB commands", MessageId = "count: 1")]
        public string LaunchTriggerStr => FolderNotificationHelper.GetLaunchTriggerString(_model);

        /// <summary>
        /// Shows the latest run's start in local time, or the fallback text when there is no run.
        /// </summary>
        public string LastRunText => LastRun.HasValue ? $"Last checked: {DalmeLio.Core.Base.Utils.FormatDate(LastRun.Value.LocalDateTime)}" : "Not checked yet";

        public TimeSpan ScheduleDailyAt
        {
            get => _model.ScheduleDailyAt;
            set
            {
                if (Equals(value, _model.ScheduleDailyAt)) return;
                _model.ScheduleDailyAt = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
            }
        }

        public TimeSpan ScheduleWeeklyAt
        {
            get => _model.ScheduleWeeklyAt;
            set
            {
                if (Equals(value, _model.ScheduleWeeklyAt)) return;
                _model.ScheduleWeeklyAt = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
            }
        }

        public TimeSpan ScheduleEvery
        {
            get => _model.ScheduleEvery;
            set
            {
                if (Equals(value, _model.ScheduleEvery)) return;
                _model.ScheduleEvery = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);

                // Changing the interval also moves the starting time to now plus the interval. At
                // 10:15 with 2 hours, the start becomes 12:15. With 20 hours it becomes 06:15,
                // which the setter below places tomorrow. Only the time of day survives, so 26
                // hours also yields 12:15.
                var now = DateTime.Now;
                now = now.Add(value);
                ScheduleEveryStartingTime = now.TimeOfDay;
            }
        }

        public string ScheduleWeeklyDays
        {
            get => _model.ScheduleWeeklyDays;
            set
            {
                if (Equals(value, _model.ScheduleWeeklyDays)) return;
                _model.ScheduleWeeklyDays = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
            }
        }

        public FolderNotificationMissedRunPolicyType MissedRunPolicy
        {
            get => _model.MissedRunPolicy;
            set
            {
                if (Equals(value, _model.MissedRunPolicy)) return;
                _model.MissedRunPolicy = value;
                RaisePropertyChanged();
            }
        }

        public bool IsRetentionEnabled
        {
            get => _model.IsRetentionEnabled;
            set
            {
                if (Equals(value, _model.IsRetentionEnabled)) return;
                _model.IsRetentionEnabled = value;
                RaisePropertyChanged();
            }
        }

        public TimeSpan ScheduleEveryStartingTime
        {
            get => _scheduleEveryStartingTime;
            set
            {
                // Only the time of day is compared, so setting the same time again leaves the
                // model's date as it was.
                if (Equals(value, _scheduleEveryStartingTime)) return;
                _scheduleEveryStartingTime = value;
                // Builds today at the given time and moves it to tomorrow unless it is still
                // ahead. At 09:00, a value of 08:00 stores tomorrow 08:00 and 11:00 stores today
                // 11:00. A time equal to now goes to tomorrow because the test is strictly
                // greater.
                var @new = DateTime.Now.Date.Add(value);
                _model.ScheduleEveryStartingTime = @new > DateTime.Now ? @new : @new.AddDays(1);
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
            }
        }

        public FolderNotificationRetentionType RetentionType
        {
            get => _model.RetentionType;
            set
            {
                if (Equals(value, _model.RetentionType)) return;
                _model.RetentionType = value;
                RaisePropertyChanged();
            }
        }


        public int RetentionDaysAmount
        {
            get => _model.RetentionDaysAmount;
            set
            {
                if (Equals(value, _model.RetentionDaysAmount)) return;
                _model.RetentionDaysAmount = value;
                RaisePropertyChanged();
            }
        }

        public int RetentionFolderNotificationsAmount
        {
            get => _model.RetentionFolderNotificationsAmount;
            set
            {
                if (Equals(value, _model.RetentionFolderNotificationsAmount)) return;
                _model.RetentionFolderNotificationsAmount = value;
                RaisePropertyChanged();
            }
        }

        public DateTime? NextLaunch
        {
            get
            {
                DateTime? next;
                try
                {
                    // Null is passed as the second argument. Any exception from the calculation
                    // makes NextLaunch null, so a binding shows no date instead of failing.
                    next = FolderNotificationHelper.CalculateNextLaunch(_model, null);
                }
                catch (Exception)
                {
                    next = null;
                }

                return next;
            }
        }

        public string ProgressDescription
        {
            get => _progressDescription;
            set
            {
                // Equal non-null text is skipped. A null value always assigns and raises, even
                // when the text is already null.
                if(value?.Equals(_progressDescription) == true) return;
                _progressDescription = value;
                RaisePropertyChanged();
            }
        }

        public FolderNotificationItem Model => _model;

        /// <summary>
        /// A new button view model is built on every read; it is not cached.
        /// </summary>
        public ItemButtonViewModel MonitoredFolderButtonViewModel =>
            new ItemButtonViewModel(MonitoredFolder, MonitoredFolderParent).BuildUp();

        public bool IsRightPanelVisible
        {
            get => _isRightPanelVisible;
            set
            {
                if (value == _isRightPanelVisible) return;
                _isRightPanelVisible = value;
                RaisePropertyChanged();
            }
        }

        #region Commands

        public ICommand HidePanelCommand
        {
            get
            {
                // Each read of the property creates a new command. After half a second the panel
                // hides only if the pointer is not over the source control. A pointer that comes
                // back within that delay keeps the panel open. A source that is not a
                // ContentControl does nothing.
                return new DelegateCommand<RoutedEventArgs>(async args =>
                {
                    await Task.Delay(500);
                    if (!(args.OriginalSource is System.Windows.Controls.ContentControl control)) return;
                    if (!control.IsMouseOver)
                    {
                        IsRightPanelVisible = false;
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Replaces the model, converts its starting time to local time again, and raises a change
        /// with an empty name, which tells bindings that every property changed. Command states are
        /// then requeried through GuiUtils.
        /// </summary>
        public void UpdateModel(FolderNotificationItem obj)
        {
            _model = obj;
            ReadStartingTime(obj);
            RaisePropertyChanged(String.Empty);
            GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
        }

        /// <summary>
        /// Returns null when Runs is null, and FirstOrDefault gives null for an empty list.
        /// </summary>
        public FolderNotificationRun GetLatestRun()
        {
            var runs = Model.Runs;
            if (runs == null) return null;
            return runs.FirstOrDefault();
        }
    }
}
