/// <summary>
/// Fixed names the settings dialog uses: the type every storage provider exports for its settings
/// page (StorageSettingsPage in each plug-in), and the key of the Accounts group's title.
/// </summary>
internal static class Literals
{
    public const string AccountSettingsVm = "StorageSettingsPage";

    public const string Accounts = "Accounts";
}
