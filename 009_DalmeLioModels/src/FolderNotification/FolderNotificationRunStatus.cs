namespace DalmeLio.Models.FolderNotification
{
    /// <summary>
    /// Result of one check of a watched folder. NotRun stands for a watch with no run history.
    /// </summary>
    public enum FolderNotificationRunStatus
    {
        InProgress = 0,
        Success = 1,
        Error = 2,
        Interrupted = 3,
        NotRun = 4,
        /// <summary>The check finished but some entries could not be read.</summary>
        SuccessWithErrors = 5,
        // Other names callers use for the same states.
        Running = InProgress,
        Completed = Success,
        LastRunSuccessful = Success,
        LastRunCouldNotStart = Error,
        Cancelled = Interrupted,
        LastRunInterrupted = Interrupted,
        LastRunSomeFilesErrored = SuccessWithErrors
    }
}
