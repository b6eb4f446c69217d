using System.Media;

/// <summary>
/// The sounds of the tray toasts (played only when SettingsPopupNotifications allows them): the
/// Windows notification sounds.
/// </summary>
internal static class DalmelioSounds
{
    public static void OnPopupNotificationShow()
    {
        SystemSounds.Asterisk.Play();
    }

    public static void OnPopupNotificationExpire()
    {
        SystemSounds.Beep.Play();
    }
}
