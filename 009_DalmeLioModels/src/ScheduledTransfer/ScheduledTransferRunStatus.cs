namespace DalmeLio.Models.ScheduledTransfer
{
    /// <summary>
    /// Result of one scheduled transfer run. InProgress while the run is going; the job sets one of the
    /// end states when it finishes.
    /// </summary>
    public enum ScheduledTransferRunStatus
    {
        InProgress = 0,
        Success = 1,
        SuccessWithErrors = 2,
        Error = 3,
        Interrupted = 4,
        /// <summary>Never ran (a transfer with no run history).</summary>
        NotRun = 5,
        // Other names callers use for the same states.
        Processing = InProgress,
        Completed = Success,
        CompletedWithErrors = SuccessWithErrors,
        Failed = Error,
        Faulted = Error,
        Stopped = Interrupted
    }
}
