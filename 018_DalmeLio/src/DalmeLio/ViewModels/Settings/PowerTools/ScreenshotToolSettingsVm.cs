using DalmeLio.Core.Localization;
using DalmeLio.Models;
using NeatView.Controls;
using Views;

namespace DalmeLio.ViewModels.Settings.PowerTools;

/// <summary>
/// Settings page: the hotkeys of the screenshot tool.
/// </summary>
public class ScreenshotToolSettingsVm : CaptureToolSettingsVm<ScreenshotToolSettingsView, SettingsScreenshotTool>
{
    public override object Icon => FlatIcon.Get("Camera");

    public override string Title => Loc.Get("Settings_ScreenshotTool_Title");
}
