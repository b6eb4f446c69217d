using DalmeLio.Models;

public static partial class ScreenshotToolHelper
{
	/// <summary>
	/// Clears the screenshot tool's hotkeys (no global, full-screen, region or window hotkey).
	/// </summary>
	public static void ResetScreenshotSettings(SettingsScreenshotTool settings)
	{
		settings.GlobalHotKey = null;
		settings.FullScreenHotKey = null;
		settings.RegionHotKey = null;
		settings.WindowHotKey = null;
	}
}
