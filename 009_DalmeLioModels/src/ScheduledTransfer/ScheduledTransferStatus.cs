namespace DalmeLio.Models.ScheduledTransfer
{
    /// <summary>
    /// State of a stored scheduled transfer: None (idle) between runs, InProgress while its job runs, and
    /// Paused while its schedule is switched off (a paused transfer is neither run nor rescheduled).
    /// </summary>
    public enum ScheduledTransferStatus
    {
        None = 0,
        InProgress = 1,
        Paused = 2,
        // Other names callers use for the same states.
        Idle = None,
        Ready = None,
        Active = None,
        Running = InProgress,
        Processing = InProgress,
        Disabled = Paused,
        Inactive = Paused
    }
}
