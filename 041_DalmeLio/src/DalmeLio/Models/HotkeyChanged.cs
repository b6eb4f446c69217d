namespace DalmeLio.Models
{
    /// <summary>
    /// Trigger pushed when the global open hotkey is changed in the settings.
    /// </summary>
    public class HotkeyChanged
    {
    }
}
