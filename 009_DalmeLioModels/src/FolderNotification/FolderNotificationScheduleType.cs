namespace DalmeLio.Models.FolderNotification
{
    /// <summary>
    /// Kind of schedule of a periodic folder watch.
    /// </summary>
    public enum FolderNotificationScheduleType
    {
        Daily = 0,
        Weekly = 1,
        Every = 2,
        // Other names callers use for the same values.
        Interval = Every,
        ScheduledWeekly = Weekly
    }
}
