namespace DalmeLio.Models.Backup
{
    /// <summary>
    /// Kind of schedule of a scheduled backup: once a day at ScheduleDailyAt, on the ScheduleWeeklyDays
    /// at ScheduleWeeklyAt, or every ScheduleEvery from ScheduleEveryStartingTime.
    /// </summary>
    public enum ScheduleType
    {
        Daily = 0,
        Weekly = 1,
        Every = 2,
        // Other names callers use for the same values.
        Interval = Every
    }
}
