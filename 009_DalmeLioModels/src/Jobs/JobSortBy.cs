namespace DalmeLio.Models.Jobs
{
    /// <summary>
    /// Sort key of a job list (backups, scheduled transfers).
    /// </summary>
    public enum JobSortBy
    {
        Name = 0,
        LastRun = 1,
        DateAdded = 2,
        Status = 3,
        Health = 4,
        LastRunDuration = 5,
        Source = 6,
        Destination = 7,
        // Other names callers use for the same values.
        NameSort = Name,
        Title = Name,
        LastRunDateSort = LastRun,
        LastRunDurationSort = LastRunDuration,
        Date = DateAdded
    }
}
