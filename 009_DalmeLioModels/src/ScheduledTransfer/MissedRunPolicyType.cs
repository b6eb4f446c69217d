namespace DalmeLio.Models.ScheduledTransfer
{
    /// <summary>
    /// What ScheduledTransferService.Init does with scheduled runs that were missed while the app was closed.
    /// </summary>
    public enum MissedRunPolicyType
    {
        /// <summary>Lists the transfer in the missed-runs notification and skips the runs.</summary>
        DisplayAndIgnore = 0,
        /// <summary>Runs the transfer right after start-up.</summary>
        RunImmediatelyWithDelay = 1,
        /// <summary>Drops the missed runs silently.</summary>
        Ignore = 2
    }
}
