namespace DalmeLio.Models.FolderNotification
{
    /// <summary>
    /// Which old check runs retention removes: those older than RetentionDaysAmount days, or all but the
    /// newest RetentionFolderNotificationsAmount.
    /// </summary>
    public enum FolderNotificationRetentionType
    {
        Days = 0,
        Count = 1,
        // Other names callers use for the same values.
        Folder = Count
    }
}
