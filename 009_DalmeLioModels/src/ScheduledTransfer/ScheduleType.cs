namespace DalmeLio.Models.ScheduledTransfer
{
    /// <summary>
    /// Kind of schedule of a scheduled transfer: daily, weekly, every N from a start time, or once on
    /// ScheduleOnDate.
    /// </summary>
    public enum ScheduleType
    {
        Daily = 0,
        Weekly = 1,
        Every = 2,
        On = 3,
        // Other names callers use for the same values.
        OnDate = On,
        OnDay = On,
        OneOff = On,
        Interval = Every
    }
}
