namespace DalmeLio.Models.FolderNotification
{
    /// <summary>
    /// Whether a folder watch is checked only by hand or periodically by its schedule.
    /// </summary>
    public enum FolderNotificationLaunchType
    {
        Manual = 0,
        Periodic = 1,
        // Other names callers use for the same values.
        Stop = Manual,
        Start = Periodic,
        AutoRun = Periodic,
        RunAutomatically = Periodic,
        Daily = Periodic
    }
}
