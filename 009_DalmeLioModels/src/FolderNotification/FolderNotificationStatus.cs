namespace DalmeLio.Models.FolderNotification
{
    /// <summary>
    /// State of a folder watch: Idle between checks, InProgress while a check runs, Paused while its
    /// schedule is switched off.
    /// </summary>
    public enum FolderNotificationStatus
    {
        Idle = 0,
        InProgress = 1,
        Paused = 2,
        // Other names callers use for the same states.
        Active = Idle,
        SchedulerRunning = InProgress
    }
}
