/*
 * Builds the wording and the key/value arguments for job run notifications from a job type, a job
 * name and an outcome. OutcomeText maps the outcome to a status phrase that Title and BuildArgs
 * both reuse, so a title and its "status" argument always use the same words.
 */
using System;
using System.Collections.Generic;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace DalmeLio.BackupSync.Extensions;

/// <summary>
/// Shared wording for job run notifications.
/// </summary>
public static class JobNotifications
{
    public static string OutcomeText(JobOutcome outcome)
    {
        switch (outcome)
        {
            case JobOutcome.Success:
                return "completed";
            case JobOutcome.Partial:
                return "completed with errors";
            // Every outcome other than Success and Partial reads as failed.
            default:
                return "failed";
        }
    }

    public static string Title(string jobType, string jobName, JobOutcome outcome)
    {
        // Example: jobType "Backup", jobName "Docs" and outcome Partial give: Backup "Docs"
        // completed with errors.
        return jobType + " \"" + jobName + "\" " + OutcomeText(outcome);
    }

    public static Dictionary<string, string> BuildArgs(
        string jobType,
        string jobName,
        string jobId,
        JobOutcome outcome,
        long sizeBytes,
        TimeSpan duration,
        string error,
        string folder = null)
    {
        // A null name, id, folder or error becomes an empty string, so no value in the map is
        // null. "event" holds the enum name and "status" holds the phrase. "time" is local time in
        // the "u" format.
        return new Dictionary<string, string>
        {
            ["event"] = outcome.ToString(),
            ["status"] = OutcomeText(outcome),
            ["type"] = jobType,
            ["job"] = jobName ?? "",
            ["jobId"] = jobId ?? "",
            ["size"] = CommonHelper.FormatSize(sizeBytes),
            ["sizeBytes"] = sizeBytes.ToString(),
            ["duration"] = Utils.FormatDuration(duration),
            ["folder"] = folder ?? "",
            ["error"] = error ?? "",
            ["time"] = DateTime.Now.ToString("u")
        };
    }
}
