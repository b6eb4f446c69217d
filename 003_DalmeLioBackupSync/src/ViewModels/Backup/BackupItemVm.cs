/*
 * Adapts one backup definition for binding. Most properties read and write the wrapped model
 * directly and raise change notifications. Setters for schedule fields also notify NextLaunch, and
 * a status change notifies every property derived from it. Health values are computed from the
 * model's runs on each read through RunHealthCalculator, after ToOutcome maps each run status. The
 * per-run history segments, in contrast, are a snapshot built only in the constructor and in
 * UpdateModel. UpdateModel swaps the model, drops cached state, rebuilds that snapshot and then
 * signals that every property changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.BackupSync.ViewModels.Backup.Utils;
using DalmeLio.BackupSync.ViewModels.Health;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using NeatView.Misc;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models.Activity;
using DalmeLio.Models.Backup;
using DalmeLio.Models.Jobs;
using GalaSoft.MvvmLight;
using BackupRunState = DalmeLio.Models.Backup.BackupRunStatus;

namespace DalmeLio.BackupSync.ViewModels.Backup
{
  public class BackupItemVm : ViewModelBase
  {
    /// <summary>
    /// Replaced by UpdateModel; every pass-through property reads whichever model is current.
    /// </summary>
    private BackupItem _model;
    /// <summary>
    /// Cache for the model's password; null means it has not been loaded yet, and UpdateModel
    /// resets it so the next read reloads it.
    /// </summary>
    private string _encryptionPassword;

    /// <summary>
    /// Local time of day of the model's interval start; it stays at its old value when the model
    /// has none.
    /// </summary>
    private TimeSpan _scheduleEveryStartingTime;
    private string _progressDescription;

    private bool _isRightPanelVisible;

    /// <summary>
    /// Snapshot refreshed only by RebuildHealthSegments, so runs added to the model later do not
    /// appear until UpdateModel is called.
    /// </summary>
    private List<RunHealthSegmentVm> _healthSegments;

    public BackupItemVm(BackupItem model)
    {
      _model = model ?? throw new Exception("Cannot be null");
      ReadStartingTime(model);

      RebuildHealthSegments();
    }

    private void ReadStartingTime(BackupItem model)
    {
      // This converts the model's stored start time to local time in place, so the model itself is
      // changed, and then keeps only its time of day.
      if (model.ScheduleEveryStartingTime.HasValue)
      {
        model.ScheduleEveryStartingTime = model.ScheduleEveryStartingTime.Value.ToLocalTime();
        _scheduleEveryStartingTime = model.ScheduleEveryStartingTime.Value.TimeOfDay;
      }
    }

    public string Id => _model.Id;
    public DateTimeOffset DateAdded => _model.Added;
    public List<BackupRun> Runs => _model.Runs;

    /// <summary>
    /// Null when the model has no runs.
    /// </summary>
    public DateTimeOffset? LastRun => GetLatestRun()?.StartTime;

    public string Name
    {
      get => _model.Name;
      set
      {
        if (Equals(value, _model.Name)) return;
        _model.Name = value;
        RaisePropertyChanged();
      }
    }

    public List<FileEntryBase> SourceItems
    {
      get => _model.SourceItems;
      set
      {
        if (Equals(value, _model.SourceItems)) return;
        _model.SourceItems = value;
        RaisePropertyChanged();
      }
    }

    public FileEntryBase TargetFolder
    {
      get => _model.TargetFolder;
      set
      {
        if (Equals(value, _model.TargetFolder)) return;
        _model.TargetFolder = value;
        RaisePropertyChanged();
        // TargetLogo is derived from TargetFolder, so it is notified here too.
        RaisePropertyChanged(nameof(TargetLogo));
      }
    }

    public FileEntryBase TargetParentFolder
    {
      get => _model.TargetParentFolder;
      set
      {
        if (Equals(value, _model.TargetParentFolder)) return;
        _model.TargetParentFolder = value;
        RaisePropertyChanged();
      }
    }

    public FileEntryBase SourceParentFolder
    {
      get => _model.SourceParentFolder;
      set
      {
        if (Equals(value, _model.SourceParentFolder)) return;
        _model.SourceParentFolder = value;
        RaisePropertyChanged();
      }
    }

    public bool IsCompressionEnabled
    {
      get => _model.IsCompressionEnabled;
      set
      {
        if (Equals(value, _model.IsCompressionEnabled)) return;
        _model.IsCompressionEnabled = value;
        RaisePropertyChanged();
      }
    }

    public bool IsEncryptionEnabled
    {
      get => _model.IsEncryptionEnabled;
      set
      {
        if (Equals(value, _model.IsEncryptionEnabled)) return;
        _model.IsEncryptionEnabled = value;

        // Goes through the EncryptionPassword setter, so the model's stored password is cleared as
        // well as the cache.
        if (!value) EncryptionPassword = null;

        RaisePropertyChanged();
      }
    }

    public string EncryptionPassword
    {
      // If the model returns null, the cache stays null and the model is asked again on the next
      // read.
      get => _encryptionPassword ?? (_encryptionPassword = _model.GetEncryptionPassword());
      set
      {
        // Compares against the property, not the field, so the stored password is loaded first and
        // writing the same value is a no-op.
        if (Equals(value, EncryptionPassword)) return;
        _encryptionPassword = value;

        _model.SetEncryptionPassword(value);

        RaisePropertyChanged();
      }
    }

    public int ZipCompressionLevel
    {
      get => _model.ZipCompressionLevel;
      set
      {
        if (Equals(value, _model.ZipCompressionLevel)) return;
        _model.ZipCompressionLevel = value;
        RaisePropertyChanged();
      }
    }

    public BackupStatus Status
    {
      get => _model.Status;
      set
      {
        if (Equals(value, _model.Status)) return;
        _model.Status = value;
        RaisePropertyChanged();
        // Every property below depends on Status, directly or through IsPaused.
        RaisePropertyChanged(() => Status);
        RaisePropertyChanged(() => IsRunning);
        RaisePropertyChanged(() => IsPaused);
        RaisePropertyChanged(() => HasBadge);
        RaisePropertyChanged(() => Health);
        RaisePropertyChanged(() => HealthTooltip);
        RaisePropertyChanged(() => HealthText);
        RaisePropertyChanged(() => HealthSortOrder);
      }
    }

    public bool IsPaused => Status == BackupStatus.Paused;
    public bool IsRunning => Status == BackupStatus.Running;
    /// <summary>
    /// Badge shows while running, or while idle with a scheduled launch.
    /// </summary>
    public bool HasBadge => Status == BackupStatus.Running || (Status == BackupStatus.Idle && _model.LaunchType == LaunchType.Scheduled);

    public BackupRunStatus? BackupRunStatus => GetLatestRun()?.Status;

    /// <summary>
    /// Null runs pass a null sequence to the calculator; pausing is passed separately because it is
    /// not a run outcome.
    /// </summary>
    public RunHealth Health =>
      RunHealthCalculator.Calculate(Runs?.Select(r => ToOutcome(r.Status)), IsPaused);

    public string HealthTooltip => Health switch
    {
      RunHealth.Healthy => Loc.Get("Common.Health.Healthy"),
      RunHealth.Warning => Loc.Get("Common.Health.Warning"),
      RunHealth.Failed => Loc.Get("Common.Health.Failed"),
      RunHealth.Paused => Loc.Get("Common.Health.Paused"),
      _ => Loc.Get("Common.Health.NeverRun"),
    };

    public int HealthSortOrder => RunHealthCalculator.Severity(Health);

    /// <summary>
    /// Single-word health label matching the tooltip, e.g. "Warning" instead of "Last run completed with errors".
    /// </summary>
    public string HealthText => Health switch
    {
      RunHealth.Healthy => Loc.Get("Common.Health.Short.Healthy"),
      RunHealth.Warning => Loc.Get("Common.Health.Short.Warning"),
      RunHealth.Failed => Loc.Get("Common.Health.Short.Failed"),
      RunHealth.Paused => Loc.Get("Common.Health.Short.Paused"),
      _ => _model.LaunchType == LaunchType.Scheduled
        ? Loc.Get("Common.Health.Short.Waiting")
        : Loc.Get("Common.Health.Short.NeverRun"),
    };

    /// <summary>The last run's size and duration, e.g. "125 GB · 12 min 34 s", or null if it did not succeed.</summary>
    public string LastRunFacts
    {
      get
      {
        var run = GetLatestRun();
        // Only a successful latest run has facts; a run that succeeded with errors, failed or is
        // still running yields null.
        if (run == null || run.Status != BackupRunState.Success) return null;
        return RunHealthSegmentVm.FormatFacts(run.TransferSize, run.StartTime, run.EndTime);
      }
    }

    /// <summary>Rich tooltip data for the segmented history bar — one segment per run, oldest first.</summary>
    public List<RunHealthSegmentVm> HealthSegments => _healthSegments;

    public LaunchType LaunchType
    {
      get => _model.LaunchType;
      set
      {
        if (Equals(value, _model.LaunchType)) return;
        _model.LaunchType = value;
        RaisePropertyChanged();
        RaisePropertyChanged(() => NextLaunch);
      }
    }

    public ScheduleType ScheduleType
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

    public string LaunchTriggerStr => _model.GetLaunchTriggerString();

    public string LastRunText => LastRun == null
      ? Loc.Get("Backup.Main.LastRun.NoRun")
      : Loc.Get("Backup.Main.LastRun.LastRun", global::DalmeLio.Core.Base.Utils.FormatDate(LastRun.Value.LocalDateTime));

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

        // Resets the start to now plus the interval, through the setter that stores the next
        // occurrence. For example, at 14:30 a 2 h interval gives 16:30; at 23:00 it wraps to
        // 01:00, which the setter places on the following day.
        ScheduleEveryStartingTime = DateTime.Now.Add(value).TimeOfDay;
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

    public MissedRunPolicyType MissedRunPolicy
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
        // Only the time of day is compared, so setting the same time again does not refresh the
        // stored date.
        if (Equals(value, _scheduleEveryStartingTime)) return;
        _scheduleEveryStartingTime = value;

        var t = DateTime.Now.Date.Add(value);
        // Next occurrence of that time: at 15:00 a value of 09:00 gives tomorrow 09:00, and 16:00
        // gives today 16:00. A time equal to the current instant goes to tomorrow.
        _model.ScheduleEveryStartingTime = t > DateTime.Now ? t : t.AddDays(1);
        RaisePropertyChanged();
        RaisePropertyChanged(() => NextLaunch);
      }
    }

    public RetentionType RetentionType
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

    public int RetentionBackupsAmount
    {
      get => _model.RetentionBackupsAmount;
      set
      {
        if (Equals(value, _model.RetentionBackupsAmount)) return;
        _model.RetentionBackupsAmount = value;
        RaisePropertyChanged();
      }
    }

    public DateTime? NextLaunch
    {
      get
      {
        DateTime? nextTime;
        try
        {
          var item = _model;
          nextTime = null;
          // Any exception from the model's calculation turns into null, so views show no next
          // launch rather than failing.
          nextTime = item.CalculateNextLaunch(nextTime);
        }
        catch (Exception)
        {
          nextTime = null;
        }

        return nextTime;
      }
    }

    public string ProgressDescription
    {
      get => _progressDescription;
      set
      {
        // A null value never counts as equal, so assigning null always stores it and raises a
        // change, even when it is already null.
        if (value?.Equals(_progressDescription) == true) return;
        _progressDescription = value;
        RaisePropertyChanged();
      }
    }

    public BackupItem Model => _model;
    /// <summary>
    /// Builds a new button view model on every read.
    /// </summary>
    public ItemButtonViewModel SourceItemsButtonViewModel => new ItemButtonViewModel(SourceItems, SourceParentFolder).BuildUp();

    public string TargetLogo =>
        TargetFolder != null ?
          AccountsProvider.Instance.Get(TargetFolder.AccountId)?.SmallLogoResourcePath :
          null;

    public ItemButtonViewModel TargetFolderButtonViewModel => new ItemButtonViewModel(TargetFolder, TargetParentFolder).BuildUp();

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

    /// <summary>
    /// A new command instance is created on every read. After half a second, the panel is hidden
    /// only if the event came from a ContentControl that the mouse has left; other sources are
    /// ignored.
    /// </summary>
    public ICommand HidePanelCommand => new DelegateCommand<System.Windows.RoutedEventArgs>(async (a) =>
    {
      await Task.Delay(500);
      if (!(a.OriginalSource is System.Windows.Controls.ContentControl c))
      {
        return;
      }

      if (!c.IsMouseOver)
      {
        IsRightPanelVisible = false;
      }
    });

    /// <summary>
    /// Re-fetch the localization-derived display strings (<see cref="HealthText"/>,
    /// <see cref="HealthTooltip"/>, <see cref="LastRunText"/>, <see cref="LaunchTriggerStr"/>) so the
    /// row card repaints in new language without losing its currently bound model.
    /// </summary>
    public void RaiseLocalizedTextChanged()
    {
      RaisePropertyChanged(() => HealthText);
      RaisePropertyChanged(() => HealthTooltip);
      RaisePropertyChanged(() => LastRunText);
      RaisePropertyChanged(() => LaunchTriggerStr);
    }

    /// <summary>
    /// Order matters: caches and the segment snapshot are reset before the empty-name notification,
    /// so views that re-read every property see the new model. Commands are then asked to
    /// re-evaluate whether they can run.
    /// </summary>
    public void UpdateModel(BackupItem obj)
    {
      _model = obj;
      _encryptionPassword = null;
      ReadStartingTime(obj);
      RebuildHealthSegments();
      RaisePropertyChanged(string.Empty);
      GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
    }

    public BackupRun GetLatestRun()
    {
      // Runs are kept newest first, so the first element is the latest run; the result is null for
      // null or empty runs.
      return Model.Runs?.FirstOrDefault();
    }

    // Captures a view-model snapshot of each historical run for the segmented tooltips on card hover.
    private void RebuildHealthSegments()
    {
      // Running runs and unmapped statuses are dropped before Take, so the history holds up to
      // HistoryLength finished runs, taken from the newest. For example, from [Running, Success,
      // Failed] only Success and Failed are kept.
      var runs = _model.Runs?
        .Where(r => ToOutcome(r.Status) != RunOutcome.Running && ToOutcome(r.Status) != RunOutcome.None) // a still-running run has no duration yet
        .Take(RunHealthCalculator.HistoryLength)
        .ToList();

      // Below the minimum, an empty list is stored rather than null, so bindings always get a
      // list.
      if (runs == null || runs.Count < RunHealthCalculator.MinRunsForHistory)
      {
        _healthSegments = new List<RunHealthSegmentVm>();
        return;
      }

      // Reversing after Take keeps the newest runs but displays them oldest first.
      runs.Reverse(); // model lists newest first; render oldest first
      _healthSegments = runs.Select(r => new RunHealthSegmentVm(
        ToOutcome(r.Status), r.StartTime, r.EndTime, r.TransferSize, r.ErrorMsg,
        ActivitySource.Backup, Id, Name, r.Id)).ToList();
    }

    // Map the backup engine's run status onto the shared run-outcome vocabulary.
    private static RunOutcome ToOutcome(BackupRunState status)
    {
      switch (status)
      {
        case BackupRunState.Success: return RunOutcome.Success;
        case BackupRunState.Failed: return RunOutcome.Failure;
        case BackupRunState.SuccessWithErrors: return RunOutcome.SuccessWithErrors;
        // An aborted run is shown with the paused outcome.
        case BackupRunState.Aborted: return RunOutcome.Paused;
        case BackupRunState.Running: return RunOutcome.Running;
        // Statuses without a mapping become None, which RebuildHealthSegments leaves out of the
        // history.
        default: return RunOutcome.None;
      }
    }
  }
}
