namespace DalmeLio.Models
{
	/// <summary>
	/// Global hotkeys of the screen recorder (ScreenRecordHandler).
	/// </summary>
	public class SettingsScreenRecordingTool : SettingsCaptureToolHotkeys
	{
	}
}
