namespace DalmeLio.Models.Backup
{
    /// <summary>
    /// Which old backup runs retention removes: those older than RetentionDaysAmount days, or all but the
    /// newest RetentionBackupsAmount.
    /// </summary>
    public enum RetentionType
    {
        Days = 0,
        MaxBackups = 1
    }
}
