namespace DalmeLio.Models.Notifications
{
    /// <summary>
    /// Kind of an in-app (bell) notification; sets its icon and colour.
    /// </summary>
    public enum NotificationType
    {
        Info = 0,
        Success = 1,
        Warning = 2,
        Error = 3,
        // Other names callers use for the same values.
        Information = Info,
        Succeeded = Success,
        Failed = Error
    }
}
