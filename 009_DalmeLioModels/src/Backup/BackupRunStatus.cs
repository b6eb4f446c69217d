namespace DalmeLio.Models.Backup
{
    /// <summary>
    /// Result of one backup run. InProgress while the run is going; the job sets one of the end states
    /// when it finishes. Stored by name, so every alias below reads back as the same value.
    /// </summary>
    public enum BackupRunStatus
    {
        InProgress = 0,
        Success = 1,
        SuccessWithErrors = 2,
        Error = 3,
        Interrupted = 4,
        /// <summary>Never ran (a job with no run history).</summary>
        NotRun = 5,
        /// <summary>The target is being checked before data is written.</summary>
        Scan = 6,
        // Other names callers use for the same states.
        Wip = InProgress,
        Running = InProgress,
        Saving = InProgress,
        Finished = Success,
        CompletedWithErrors = SuccessWithErrors,
        SuccessWithFailures = SuccessWithErrors,
        PartiallySuccessful = SuccessWithErrors,
        Warning = SuccessWithErrors,
        SyncFinished = SuccessWithErrors,
        Failed = Error,
        Stopped = Interrupted,
        Aborted = Interrupted,
        InterruptedByAppClose = Interrupted,
        FinishedFailed = Interrupted
    }
}
