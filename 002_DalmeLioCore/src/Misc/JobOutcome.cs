namespace DalmeLio.Core.Misc
{
    /// <summary>
    /// How a scheduled job's run ended, as the notification rules see it.
    /// </summary>
    public enum JobOutcome
    {
        Success,
        CompletedWithErrors,
        Failure,
        Succeeded = Success,
        SuccessWithErrors = CompletedWithErrors,
        Partial = CompletedWithErrors,
        Warning = CompletedWithErrors,
        Failed = Failure,
        Error = Failure
    }

    public enum PublishStrategy
    {
        ParallelNoWait
    }
}
