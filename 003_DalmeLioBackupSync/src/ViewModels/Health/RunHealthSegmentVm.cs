/*
 * Holds a run's outcome, times, size and error, and builds its hover text from them. The tooltip
 * stacks the local start date, the localized outcome, a size and duration line when either is
 * known, and the error cut to 200 characters. OpenLogCommand opens the activity page scoped to the
 * run's source, job and run id. FormatFacts is public and static, so the summary line can be built
 * without a segment instance.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.Extras.ViewModels.Activity;
using DalmeLio.Dialogs.Extras.ViewModels.Jobs;
using DalmeLio.Models.Activity;
using DalmeLio.Models.Jobs;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using System;
using System.Text;
using System.Windows.Input;
using DalmeLio.Core.Misc;

namespace DalmeLio.BackupSync.ViewModels.Health;

/// <summary>
/// A single run's segment in the run-health view, with its tooltip and log command.
/// </summary>
public class RunHealthSegmentVm : ViewModelBase
{
    /// <summary>
    /// These values are kept only so the log can be opened; no displayed property reads them.
    /// </summary>
    private readonly ActivitySource _source;
    private readonly string? _jobId;
    private readonly string? _jobName;
    private readonly string? _runId;

    public RunHealthSegmentVm(
        RunOutcome outcome,
        DateTimeOffset startTime,
        DateTimeOffset? endTime,
        long? transferSize,
        string? errorMsg,
        ActivitySource source,
        string? jobId,
        string? jobName,
        string? runId)
    {
        Outcome = outcome;
        StartTime = startTime;
        EndTime = endTime;
        TransferSize = transferSize;
        ErrorMsg = errorMsg;
        _source = source;
        _jobId = jobId;
        _jobName = jobName;
        _runId = runId;
    }

    public RunOutcome Outcome { get; }

    public DateTimeOffset StartTime { get; }

    public DateTimeOffset? EndTime { get; }

    public long? TransferSize { get; }

    public string? ErrorMsg { get; }

    public string Tooltip
    {
        get
        {
            // Rebuilt on every read; nothing is cached.
            var sb = new StringBuilder();
            sb.AppendLine(DalmeLio.Core.Base.Utils.FormatDate(StartTime.LocalDateTime));
            sb.Append(StatusText);

            var facts = Facts;
            if (!string.IsNullOrEmpty(facts))
            {
                // A line break is added only before a part that follows, so the text never ends
                // with an empty line.
                sb.AppendLine();
                sb.Append(facts);
            }

            if (!string.IsNullOrEmpty(ErrorMsg))
            {
                sb.AppendLine();
                sb.Append(Truncate(ErrorMsg, 200));
            }

            return sb.ToString();
        }
    }

    public string StatusText => Outcome switch
    {
        RunOutcome.Success => Loc.Get("Common.RunStatus.Success"),
        RunOutcome.SuccessWithErrors => Loc.Get("Common.RunStatus.SuccessWithErrors"),
        RunOutcome.Error => Loc.Get("Common.RunStatus.Error"),
        RunOutcome.Interrupted => Loc.Get("Common.RunStatus.Interrupted"),
        RunOutcome.InProgress => Loc.Get("Common.RunStatus.InProgress"),
        _ => "--"
    };

    /// <summary>
    /// One-line "size · duration" summary, or null when there is nothing to show.
    /// </summary>
    private string? Facts => FormatFacts(TransferSize, StartTime, EndTime);

    /// <summary>
    /// The "size · duration" summary for a run, or null when neither is known.
    /// </summary>
    public static string? FormatFacts(long? transferSize, DateTimeOffset startTime, DateTimeOffset? endTime)
    {
        // If both parts are known they are joined with a middle dot; if only one is known it is
        // returned alone; if neither is known the result is null. A run with a size but no end
        // time yields just the size text.
        var size = transferSize.HasValue ? CommonHelper.FormatSize(transferSize.Value) : null;
        var duration = endTime.HasValue ? DalmeLio.Core.Base.Utils.FormatDuration(endTime.Value - startTime) : null;
        if (size != null && duration != null)
            return $"{size}  ·  {duration}";
        return size ?? duration;
    }

    /// <summary>
    /// A new command is created on each read. It can execute only when a run id exists.
    /// </summary>
    public ICommand OpenLogCommand => new DelegateCommand(OnOpenLog, () => _runId != null);

    private void OnOpenLog()
    {
        if (_runId == null) return;
        // Open returns the activity page, and ApplyScope then narrows that page to this run.
        ActivityPageVm.Open(_source, _jobId, _jobName).ApplyScope(_source, _jobId, _jobName, _runId);
    }

    /// <summary>
    /// A 250-character message becomes its first 200 characters plus "…". Null, empty and short
    /// strings are returned unchanged.
    /// </summary>
    private static string Truncate(string value, int max)
        => string.IsNullOrEmpty(value) || value.Length <= max ? value : value.Substring(0, max) + "…";
}
