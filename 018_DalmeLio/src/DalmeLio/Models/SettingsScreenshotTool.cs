namespace DalmeLio.Models
{
	/// <summary>
	/// Global hotkeys of the screenshot tool (ScreenshotLaunchHandler).
	/// </summary>
	public class SettingsScreenshotTool : SettingsCaptureToolHotkeys
	{
	}
}
