using System;
using System.Collections.Generic;
using System.Linq;
using DalmeLio.Models.Backup;
using DalmeLio.Models.ScheduledTransfer;
using Newtonsoft.Json.Linq;

internal static partial class ReportJsonBuilder
{
    /// <summary>
    /// The items whose status name equals the filter (ignoring case); all of them for a blank filter.
    /// </summary>
    private static List<T> FilterByStatus<T>(List<T> items, string statusFilter, Func<T, string> status)
    {
        if (items == null)
            return new List<T>();
        if (string.IsNullOrWhiteSpace(statusFilter))
            return items;
        return items.Where(item => string.Equals(status(item), statusFilter.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
    }

    /// <summary>
    /// One line of the backup list: id, name, status, schedule, run count and the newest run.
    /// </summary>
    private static JObject ToSummary(BackupItem backup)
    {
        var latestRun = backup.Runs == null ? null : backup.Runs.Where(r => r != null).OrderByDescending(r => r.StartTime).FirstOrDefault();
        var jo = new JObject
        {
            ["id"] = backup.Id,
            ["name"] = backup.Name,
            ["status"] = backup.Status.ToString(),
            ["schedule"] = BuildScheduleInfo(backup.LaunchType.ToString(), backup.ScheduleType.ToString(),
                backup.ScheduleDailyAt, backup.ScheduleWeeklyAt, backup.ScheduleEvery, backup.ScheduleWeeklyDays),
            ["runCount"] = backup.Runs == null ? 0 : backup.Runs.Count
        };
        if (latestRun != null)
        {
            jo["lastRunTime"] = latestRun.StartTime.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            jo["lastRunStatus"] = latestRun.Status.ToString();
        }
        return jo;
    }

    /// <summary>
    /// One line of the scheduled-transfer list: id, name, status, schedule, run count and the newest run.
    /// </summary>
    private static JObject ToSummary(ScheduledTransferItem item)
    {
        var latestRun = item.Runs == null ? null : item.Runs.Where(r => r != null).OrderByDescending(r => r.StartTime).FirstOrDefault();
        var jo = new JObject
        {
            ["id"] = item.Id,
            ["name"] = item.Name,
            ["status"] = item.Status.ToString(),
            ["schedule"] = BuildScheduleInfo(item.LaunchType.ToString(), item.ScheduleType.ToString(),
                item.ScheduleDailyAt, item.ScheduleWeeklyAt, item.ScheduleEvery, item.ScheduleWeeklyDays),
            ["runCount"] = item.Runs == null ? 0 : item.Runs.Count
        };
        if (latestRun != null)
        {
            jo["lastRunTime"] = latestRun.StartTime.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            jo["lastRunStatus"] = latestRun.Status.ToString();
        }
        return jo;
    }

    /// <summary>
    /// The scheduled transfer whose id or name is given (as FindBackup finds a backup).
    /// </summary>
    private static ScheduledTransferItem FindEntity(List<ScheduledTransferItem> items, string id, string what)
    {
        var item = (items ?? new List<ScheduledTransferItem>()).FirstOrDefault(t =>
            string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(t.Name, id, StringComparison.OrdinalIgnoreCase));
        if (item == null)
            throw new CodedException(StringTable.Lookup(-1905537963), what + " '" + id + "' was not found.");
        return item;
    }
}
