/*
 * Builds read-only JSON reports over backups, scheduled transfers and the activity history, for
 * use by callers that want plain JObject results. Each public Build*Async method resolves the
 * matching requests service through FileToolHandlers.Resolve, fetches the full list, then filters
 * it, pages it or looks up one entry before the private helpers shape the JSON. List reports
 * return an "items" array plus a "totalCount". The backup detail and backup lookup results both
 * run through AddRunStats, which adds failure-streak figures from the run history. No state is
 * kept between calls, so every call fetches fresh data.
 */
using Autofac;
using DalmeLio.Models.Activity;
using DalmeLio.Models.Backup;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Requests.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Read-only data query tools for Backup, Schedule, and History.
/// </summary>
internal static partial class ReportJsonBuilder
{
    /// <summary>
    /// Lists backups whose status matches statusFilter; the matching is done by FilterByStatus on
    /// the status enum's name.
    /// </summary>
    public static async Task<JObject> BuildBackupReportAsync(string statusFilter)
    {
        var backups = await FileToolHandlers.Resolve<IBackupRequestsService>().GetAll();
        var filtered = FilterByStatus(backups, statusFilter, b => b.Status.ToString());
        var result = new JArray();
        foreach (var b in filtered)
            result.Add(ToSummary(b));
        // totalCount is the size of the full fetched list before status filtering, so it can be
        // larger than the number of items.
        return new JObject { ["items"] = result, ["totalCount"] = backups.Count };
    }

    public static async Task<JObject> BuildScheduledReportAsync(string statusFilter)
    {
        var transfers = await FileToolHandlers.Resolve<IScheduledTransferRequestsService>().GetAll();
        var filtered = FilterByStatus(transfers, statusFilter, t => t.Status.ToString());
        var result = new JArray();
        foreach (var t in filtered)
            result.Add(ToSummary(t));
        return new JObject { ["items"] = result, ["totalCount"] = transfers.Count };
    }

    /// <summary>
    /// Returns the detail JSON for one backup; FindBackup accepts either the backup's id or its
    /// name.
    /// </summary>
    public static async Task<JObject> BuildBackupItemsAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentException("Backup id is required.", nameof(id));
        var backup = FindBackup(await FileToolHandlers.Resolve<IBackupRequestsService>().GetAll(), id);

        return GetBackupDetailsJson(backup);
    }

    public static async Task<JObject> BuildScheduledItemsAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentException("Transfer id is required.", nameof(id));
        var item = FindEntity(await FileToolHandlers.Resolve<IScheduledTransferRequestsService>().GetAll(), id, "Scheduled transfer");

        return GetScheduledTransferDetailsJson(item);
    }

    /// <summary>
    /// Pages the activity log after three optional filters. A blank filter argument leaves that
    /// filter off.
    /// </summary>
    public static async Task<JObject> BuildActivityReportAsync(
        string activityType, string entityType, string entityId, string query, int pageIndex, int pageSize)
    {
        // An out-of-range page size falls back to 20: for example, 0 or 150 becomes 20, while 100
        // is kept.
        if (pageSize <= 0 || pageSize > 100) pageSize = 20;

        // Newest entries come first, and entries with the same timestamp are ordered by Ordinal,
        // highest first.
        var entries = (await FileToolHandlers.Resolve<IActivityRequestsService>().Get())
            .OrderByDescending(e => e.Timestamp)
            .ThenByDescending(e => e.Ordinal)
            .ToList();

        // Filter by category
        if (!string.IsNullOrWhiteSpace(entityType))
        {
            // entityType is compared ignoring case against three fixed category names. Any other
            // non-blank value applies no category filter at all.
            if (string.Equals(entityType, "backup", StringComparison.OrdinalIgnoreCase))
                entries = entries.Where(e => e.Source == ActivitySource.Backup).ToList();
            else if (string.Equals(entityType, "scheduled-transfer", StringComparison.OrdinalIgnoreCase))
                entries = entries.Where(e => e.Source == ActivitySource.ScheduledTransfer).ToList();
            else if (string.Equals(entityType, "transfer-to-target", StringComparison.OrdinalIgnoreCase))
                entries = entries.Where(e => e.Source == ActivitySource.Transfer).ToList();
        }

        // Filter by action type
        if (!string.IsNullOrWhiteSpace(activityType))
            entries = entries.Where(e => string.Equals(e.Title, activityType, StringComparison.OrdinalIgnoreCase)).ToList();

        // Filter by free-text query
        if (!string.IsNullOrWhiteSpace(query))
            entries = entries.Where(e =>
                (e.SourceName ?? "").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (e.Message ?? "").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (e.Title ?? "").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (e.Detail ?? "").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

        // total is counted after all filters but before paging. For example, with pageIndex 2 and
        // pageSize 20, entries 41 to 60 of the filtered list are returned.
        var total = entries.Count;
        // Only the requested page is returned, so totalCount can be larger than the number of items.
        var page = entries.Skip(pageIndex * pageSize).Take(pageSize);
        var result = new JArray();
        foreach (var e in page)
        {
            // An activity entry (DalmeLio.Models.Activity) names its job and says what happened; it has no
            // target, duration or size of its own.
            var jo = new JObject
            {
                ["id"] = e.Id,
                ["time"] = e.Timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"),
                ["source"] = e.SourceName ?? "",
                ["message"] = e.Message ?? "",
                ["action"] = e.Title,
                ["status"] = e.Severity.ToString(),
                ["category"] = e.Source.ToString()
            };
            // The error key appears only on Error-severity entries that have detail text, and that
            // text is cut to 500 characters plus "...".
            if (e.Severity == ActivitySeverity.Error && !string.IsNullOrEmpty(e.Detail))
                jo["error"] = Truncate(e.Detail, 500);
            result.Add(jo);
        }

        return new JObject { ["items"] = result, ["totalCount"] = total };
    }

    // ============================================================
    // Helpers
    // ============================================================

    private static BackupItem FindBackup(List<BackupItem> backups, string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905548476));
        // Matches the id's string form or the name, ignoring case. When several backups match, the
        // first one in list order wins.
        var backup = backups.FirstOrDefault(b =>
            string.Equals(Convert.ToString(b.Id), name, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
        // Both exceptions carry codes and messages read from StringTable; the not-found message
        // embeds the given name.
        if (backup == null)
            throw new CodedException(StringTable.Lookup(-1905537963),
                StringTable.Lookup(-1905548423) + name + StringTable.Lookup(-1905548521));
        return backup;
    }

    private static JObject GetBackupDetailsJson(BackupItem backup)
    {
        var runs = backup.Runs;
        // latestRun is the newest run of any status, while the run that AddRunStats treats as the
        // last success may be an older one.
        var latestRun = runs == null ? null : runs.OrderByDescending(r => r.StartTime).FirstOrDefault();

        var jo = new JObject
        {
            ["id"] = backup.Id,
            ["name"] = backup.Name,
            ["status"] = backup.Status.ToString(),
            ["schedule"] = BuildScheduleInfo(backup.LaunchType.ToString(), backup.ScheduleType.ToString(),
                backup.ScheduleDailyAt, backup.ScheduleWeeklyAt, backup.ScheduleEvery, backup.ScheduleWeeklyDays),
            ["isCompressionEnabled"] = backup.IsCompressionEnabled,
            ["isEncryptionEnabled"] = backup.IsEncryptionEnabled,
            ["retention"] = backup.IsRetentionEnabled
                ? backup.RetentionType.ToString() + " - " +
                  (backup.RetentionType.ToString().IndexOf("Backup", StringComparison.OrdinalIgnoreCase) >= 0
                      ? backup.RetentionBackupsAmount.ToString() + " backups"
                      : backup.RetentionDaysAmount.ToString() + " days") +
                  StringTable.Lookup(-1905530575)
                : "Disabled",
            ["source"] = BuildFolderInfo(backup.SourceParentFolder, backup.SourceItems),
            ["target"] = BuildFolderInfo(backup.TargetFolder ?? backup.TargetParentFolder),
            ["runCount"] = runs == null ? 0 : runs.Count
        };

        // Adds the failure-streak keys to the same object, after the base fields are set.
        AddRunStats(jo, backup);

        if (latestRun != null)
        {
            jo["lastRun"] = new JObject
            {
                ["time"] = latestRun.StartTime.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                ["status"] = latestRun.Status.ToString(),
                ["size"] = latestRun.TransferSize.HasValue
                    ? FileToolHandlers.FormatFileSize(latestRun.TransferSize.Value)
                    : null,
                ["error"] = latestRun.ErrorMsg
            };
        }

        return jo;
    }

    /// <summary>
    /// Uses the same schedule and folder helpers as the backup details, but builds no run
    /// statistics and no last-run block.
    /// </summary>
    private static JObject GetScheduledTransferDetailsJson(ScheduledTransferItem item)
    {
        return new JObject
        {
            ["id"] = item.Id,
            ["name"] = item.Name,
            ["status"] = item.Status.ToString(),
            ["schedule"] = BuildScheduleInfo(item.LaunchType.ToString(), item.ScheduleType.ToString(),
                item.ScheduleDailyAt, item.ScheduleWeeklyAt, item.ScheduleEvery, item.ScheduleWeeklyDays),
            ["source"] = BuildFolderInfo(item.SourceParentFolder, item.SourceItems),
            ["target"] = BuildFolderInfo(item.TargetFolder ?? item.TargetParentFolder),
            ["runCount"] = item.Runs == null ? 0 : item.Runs.Count
        };
    }

    /// <summary>
    /// The checks run in a fixed order: an Immediate launch type wins over any schedule type, then
    /// Daily, Weekly and Every are tested in turn as substrings, ignoring case. If none of them
    /// match, the raw launch and schedule type names are joined with " / ".
    /// </summary>
    private static string BuildScheduleInfo(string launchType, string schedType, TimeSpan daily, TimeSpan weekly, TimeSpan every, string weeklyDays)
    {
        if (launchType.IndexOf("Immediate", StringComparison.OrdinalIgnoreCase) >= 0)
            return "Starts immediately";
        if (schedType.IndexOf("Daily", StringComparison.OrdinalIgnoreCase) >= 0)
            return "Daily at " + daily.ToString(@"hh\:mm");
        // An empty weeklyDays string is shown as "all". The "hh" format prints only the hours part
        // of the TimeSpan, so any whole days are dropped.
        if (schedType.IndexOf("Weekly", StringComparison.OrdinalIgnoreCase) >= 0)
            return "Weekly on " + (string.IsNullOrEmpty(weeklyDays) ? "all" : weeklyDays) + " at " + weekly.ToString(@"hh\:mm");
        // The interval is truncated to whole units: 90 minutes gives "Every 1h" and 45 minutes
        // gives "Every 45min".
        if (schedType.IndexOf("Every", StringComparison.OrdinalIgnoreCase) >= 0)
            return "Every " + (every.TotalHours >= 1 ? ((int)every.TotalHours) + "h" : ((int)every.TotalMinutes) + "min");
        return launchType + " / " + schedType;
    }

    private static JToken BuildFolderInfo(
        DalmeLio.Core.Models.FileEntryBase folder,
        List<DalmeLio.Core.Models.FileEntryBase> items = null)
    {
        // A null folder becomes a JSON null, so the caller can use TargetFolder ??
        // TargetParentFolder and still get null when both are missing.
        if (folder == null) return null;
        // When IsForeignAccount returns false for the folder's account id, no path details are
        // built; a marker object with "unassigned" set to true and a reason is returned instead.
        if (!FileEntryOperations.IsForeignAccount(folder.AccountId))
            return new JObject { ["unassigned"] = true, ["reason"] = "account-id-missing" };

        // If the provider instance or the account is missing, "machine" is null and "account"
        // reads "(not found)".
        var account = DalmeLio.Core.Base.AccountsProvider.Instance?.Get(folder.AccountId);
        var info = new JObject
        {
            ["path"] = folder.FullName,
            ["machine"] = account == null ? null : AccountPath.FormatPath(account, folder.FullName),
            ["account"] = account == null ? "(not found)" : account.Title
        };
        // Selected source items are listed only when the list has entries, so an empty list and a
        // null list both leave the key out.
        if (items != null && items.Count > 0)
            info["items"] = new JArray(items.Select(i => i.FullName).ToArray());
        return info;
    }

    /// <summary>
    /// Does nothing when there are no runs. Otherwise it adds recentFailedCount,
    /// consecutiveFailures and lastSuccessfulRunTime, and adds nextExpectedCheckTime whenever there
    /// is no successful run or the newest run failed.
    /// </summary>
    private static void AddRunStats(JObject jo, BackupItem backup)
    {
        if (backup.Runs == null || backup.Runs.Count == 0) return;

        var runs = backup.Runs.OrderByDescending(r => r.StartTime).ToList();
        // The newest run with status Success or SuccessWithFailures counts as the last success.
        BackupRun lastRun = runs.FirstOrDefault(r =>
            r != null &&
            (r.Status == BackupRunStatus.Success ||
             r.Status == BackupRunStatus.SuccessWithFailures));

        int consecutiveFailures = 0;
        // The streak counts Failed runs from the newest one back, and stops at the first run with
        // any other status. For example, newest-first statuses of Failed, Failed, Success give 2.
        foreach (var r in runs)
        {
            if (r.Status != BackupRunStatus.Failed) break;
            consecutiveFailures++;
        }

        // This counts Failed runs among the 20 newest runs, whether or not they are consecutive.
        jo["recentFailedCount"] = runs.Take(20).Count(r => r.Status == BackupRunStatus.Failed);
        jo["consecutiveFailures"] = consecutiveFailures;
        jo["lastSuccessfulRunTime"] = lastRun?.StartTime.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");

        if (lastRun == null)
        {
            jo["nextExpectedCheckTime"] = "Not enough successful run history";
            return;
        }

        // Three or more failures in a row get the attention text; one or two get a shorter note.
        // With no current streak, nextExpectedCheckTime is not set at all.
        if (consecutiveFailures >= 3)
        {
            jo["nextExpectedCheckTime"] =
                "Needs attention: " + consecutiveFailures +
                " consecutive failed runs; last success was at " +
                lastRun.StartTime.LocalDateTime.ToString("yyyy-MM-dd HH:mm") +
                StringTable.Lookup(-1905541611);
            return;
        }

        if (consecutiveFailures > 0)
        {
            jo["nextExpectedCheckTime"] = consecutiveFailures + StringTable.Lookup(-1905541166);
        }
    }

    /// <summary>
    /// Applies the same success test that AddRunStats uses inline: Success or SuccessWithFailures,
    /// with null runs counting as false.
    /// </summary>
    private static bool IsConfirmableRun(BackupRun run)
    {
        return run != null &&
               (run.Status == BackupRunStatus.Success ||
                run.Status == BackupRunStatus.SuccessWithFailures);
    }

    /// <summary>
    /// Copies each BackupRun into a RunSummary and passes the list to the overload below. A null
    /// run list is passed through as null.
    /// </summary>
    private static JArray BuildJsonRunInfo(List<BackupRun> runs, int count)
    {
        return BuildJsonRunInfo(
            runs == null ? null : runs.Select(r =>
            {
                var summary = new RunSummary();
                summary.SetStartTime(r.StartTime);
                summary.SetStatus(r.Status.ToString());
                summary.SetEndTime(r.EndTime);
                summary.SetSize(r.TransferSize);
                summary.Error = r.ErrorMsg;
                return summary;
            }).ToList(),
            count);
    }

    /// <summary>
    /// Sorts the runs by start time, newest first, and keeps at most count of them. A null list
    /// gives an empty array.
    /// </summary>
    private static JArray BuildJsonRunInfo(List<RunSummary> runs, int count)
    {
        var arr = new JArray();
        if (runs == null) return arr;
        foreach (var r in runs.OrderByDescending(r => r.GetStartTime()).Take(count))
        {
            var jo = new JObject
            {
                ["time"] = r.GetStartTime().LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                ["status"] = r.GetStatus()
            };
            // Duration is shown only when the run has an end time. Error text is cut to 500
            // characters.
            if (r.GetEndTime().HasValue)
                jo["duration"] = FormatDuration(r.GetEndTime().Value - r.GetStartTime());
            if (r.GetSize().HasValue)
                jo["size"] = FileToolHandlers.FormatFileSize(r.GetSize().Value);
            if (!string.IsNullOrEmpty(r.Error))
                jo["error"] = Truncate(r.Error, 500);
            arr.Add(jo);
        }
        return arr;
    }

    /// <summary>
    /// Every unit is truncated rather than rounded: 45.9 seconds gives "45sec", 125 seconds gives
    /// "2min 5sec", and 3725 seconds gives "1h 2min".
    /// </summary>
    private static string FormatDuration(TimeSpan ts)
    {
        if (ts.TotalSeconds < 60) return ((int)ts.TotalSeconds) + "sec";
        if (ts.TotalMinutes < 60) return ((int)ts.TotalMinutes) + "min " + ts.Seconds + "sec";
        return ((int)ts.TotalHours) + "h " + ts.Minutes + "min";
    }

    private static string Truncate(string s, int max)
    {
        // Null or empty input is returned unchanged. A longer string keeps its first max
        // characters and gains "...", so the result is max + 3 characters long.
        if (string.IsNullOrEmpty(s) || s.Length <= max) return s;
        return s.Substring(0, max) + "...";
    }

    /// <summary>
    /// Parsing ignores case. On failure the exception message lists every name defined by T, joined
    /// with a StringTable separator.
    /// </summary>
    private static T ParseEnum<T>(string value, string what) where T : struct
    {
        T result;
        if (Enum.TryParse<T>(value, true, out result)) return result;
        throw new CodedException(StringTable.Lookup(-1905547005),
            StringTable.Lookup(-1905525114) + value + StringTable.Lookup(-1905541198) + what +
            StringTable.Lookup(-1905541302) + string.Join(StringTable.Lookup(-1905527563), Enum.GetNames(typeof(T))) +
            StringTable.Lookup(-1905528511));
    }

    /// <summary>
    /// Returns the 50 newest runs plus the failure statistics, and totalRuns counts all runs, not
    /// just those listed.
    /// </summary>
    public static async Task<JObject> BuildBackupLookupAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentException("Backup id or name is required.", nameof(id));

        var backup = FindBackup(await FileToolHandlers.Resolve<IBackupRequestsService>().GetAll(), id);

        var result = new JObject
        {
            ["backupName"] = backup.Name,
            ["totalRuns"] = backup.Runs?.Count ?? 0,
            ["runs"] = BuildJsonRunInfo(backup.Runs, 50)
        };

        AddRunStats(result, backup);
        return result;
    }

    /// <summary>
    /// Carries the run fields that BuildJsonRunInfo formats, so the JSON shaping works on this one
    /// shape after BackupRun values are copied in.
    /// </summary>
    private sealed class RunSummary
    {
        private string name;
        private DateTimeOffset startTime;
        private DateTimeOffset? endTime;
        private string status;
        private long? size;

        public string GetName() { return name; }
        public void SetName(string value) { name = value; }

        public DateTimeOffset GetStartTime() { return startTime; }
        public void SetStartTime(DateTimeOffset value) { startTime = value; }

        public DateTimeOffset? GetEndTime() { return endTime; }
        public void SetEndTime(DateTimeOffset? value) { endTime = value; }

        public string GetStatus() { return status; }
        public void SetStatus(string value) { status = value; }

        public string Error { get; set; }

        public long? GetSize() { return size; }
        public void SetSize(long? value) { size = value; }
    }
}
