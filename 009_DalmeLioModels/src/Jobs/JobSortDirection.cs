namespace DalmeLio.Models.Jobs
{
    /// <summary>
    /// Sort direction of a job list.
    /// </summary>
    public enum JobSortDirection
    {
        Ascending = 0,
        Descending = 1,
        // Other names callers use for the same values.
        Asc = Ascending,
        Desc = Descending
    }
}
