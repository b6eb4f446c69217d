namespace DalmeLio.Models.Backup
{
    /// <summary>
    /// How a backup is started: only by hand, or also by its schedule.
    /// </summary>
    public enum LaunchType
    {
        Manual = 0,
        Scheduled = 1,
        // Other names callers use for the same values.
        Automatic = Scheduled,
        Schedule = Scheduled
    }
}
