namespace DalmeLio.ViewModels.Settings;

/// <summary>
/// Localization keys of the settings dialog's group tabs (notifications, power tools, provider plug-ins).
/// </summary>
internal static class Strings
{
    public const string Localization = nameof(Localization);

    public const string PowerTools = nameof(PowerTools);

    public const string Plugins = nameof(Plugins);
}
