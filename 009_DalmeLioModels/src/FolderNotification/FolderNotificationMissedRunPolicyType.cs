namespace DalmeLio.Models.FolderNotification
{
    /// <summary>
    /// What FolderNotificationService.Init does with checks missed while the app was closed.
    /// </summary>
    public enum FolderNotificationMissedRunPolicyType
    {
        /// <summary>Lists the watch in the missed-runs notification.</summary>
        Alert = 0,
        /// <summary>Checks the folder right after start-up.</summary>
        RunImmediately = 1,
        /// <summary>Drops the missed checks.</summary>
        Ignore = 2
    }
}
