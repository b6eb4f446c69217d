namespace DalmeLio.Models.ScheduledTransfer
{
    /// <summary>
    /// How a scheduled transfer is started: only by hand, or also by its schedule.
    /// </summary>
    public enum LaunchType
    {
        Manual = 0,
        Scheduled = 1,
        // Other names callers use for the same values.
        AutomaticOnly = Scheduled,
        Timer = Scheduled
    }
}
