namespace DalmeLio.Models.Activity
{
    /// <summary>
    /// How hard an activity line should stand out. Ordered lowest to highest so a filter
    /// can read "show me the problems" as "at least Warning".
    /// </summary>
    public enum ActivitySeverity
    {
        /// <summary>
        /// These numbers set the MinSeverity order; renumbering them changes which entries filters
        /// keep.
        /// </summary>
        Info = 0,
        Success = 1,
        Warning = 2,
        Error = 3,

        // Other names callers use for the same levels.
        Information = Info,
        Informational = Info,
        Warn = Warning,
        Critical = Error
    }
}
