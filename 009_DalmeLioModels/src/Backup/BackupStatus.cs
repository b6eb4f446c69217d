namespace DalmeLio.Models.Backup
{
    /// <summary>
    /// State of a stored backup job. The job is Idle between runs, InProgress while BackupJob runs it,
    /// and Paused while its schedule is switched off (a paused job is neither run nor rescheduled).
    /// </summary>
    public enum BackupStatus
    {
        Idle = 0,
        InProgress = 1,
        Paused = 2,
        // Other names callers use for the same states.
        Ready = Idle,
        Started = Idle,
        Running = InProgress,
        Disabled = Paused,
        Stopped = Paused
    }
}
