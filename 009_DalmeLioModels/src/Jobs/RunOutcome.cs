namespace DalmeLio.Models.Jobs
{
    /// <summary>
    /// The outcome of one job run in the vocabulary shared by every scheduler (backup, scheduled
    /// transfer, folder watch), fed to RunHealthCalculator.
    /// </summary>
    public enum RunOutcome
    {
        /// <summary>No outcome stamped yet.</summary>
        None = 0,
        Running = 1,
        Success = 2,
        PartialSuccess = 3,
        Failed = 4,
        Interrupted = 5,
        // Other names callers use for the same values.
        Unknown = None,
        InProgress = Running,
        SuccessWithErrors = PartialSuccess,
        Error = Failed,
        Failure = Failed,
        Canceled = Interrupted,
        Paused = Interrupted
    }
}
