namespace DalmeLio.Models.Backup
{
    /// <summary>
    /// What BackupService.Init does with scheduled runs that were missed while the app was closed.
    /// </summary>
    public enum MissedRunPolicyType
    {
        /// <summary>Lists the backup in the missed-runs notification so the user decides.</summary>
        Notify = 0,
        /// <summary>Runs the backup shortly after start-up.</summary>
        RunImmediatelly = 1,
        /// <summary>Drops the missed runs; the next scheduled run happens as usual.</summary>
        Ignore = 2,
        // Other names callers use for the same values.
        RunImmediately = RunImmediatelly
    }
}
