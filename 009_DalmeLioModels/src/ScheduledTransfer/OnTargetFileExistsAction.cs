namespace DalmeLio.Models.ScheduledTransfer
{
    /// <summary>
    /// What a scheduled transfer does when a file of the same name already exists in the target.
    /// </summary>
    public enum OnTargetFileExistsAction
    {
        Replace = 0,
        Skip = 1,
        // Other names callers use for the same values.
        Overwrite = Replace
    }
}
