namespace DalmeLio.Models.FolderNotification
{
    /// <summary>
    /// Where a folder watch sends its alert: the in-app bell, an email to EmailRecipient, or Telegram.
    /// </summary>
    public enum FolderNotificationChannelType
    {
        Bell = 0,
        Email = 1,
        Telegram = 2,
        // Other names callers use for the same values.
        InApp = Bell,
        EmailInApp = Bell
    }
}
