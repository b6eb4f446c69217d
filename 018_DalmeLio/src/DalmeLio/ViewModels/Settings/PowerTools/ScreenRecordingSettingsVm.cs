using DalmeLio.Core.Localization;
using DalmeLio.Models;
using NeatView.Controls;
using Views;

namespace DalmeLio.ViewModels.Settings.PowerTools;

/// <summary>
/// Settings page: the hotkeys of the screen recorder.
/// </summary>
public class ScreenRecordingSettingsVm : CaptureToolSettingsVm<ScreenRecordingSettingsView, SettingsScreenRecordingTool>
{
    public override object Icon => FlatIcon.Get("Video");

    public override string Title => Loc.Get("Settings_ScreenRecording_Title");
}
