using DalmeLio.Core.Localization;
using DalmeLio.Models;
using NeatView.Controls;
using Views;

namespace DalmeLio.ViewModels.Settings.PowerTools;

/// <summary>
/// Settings page: the hotkeys of the screen recorder (checked for clashes by the hotkeys page).
/// </summary>
public class ScreenRecordingSettingsVm : DalmeLio.Dialogs.ViewModels.SettingsPageDialogViewModel<ScreenRecordingSettingsView, SettingsScreenRecordingTool>
{
    public override object Icon => FlatIcon.Get("Video");

    public override string Title => Loc.Get("Settings_ScreenRecording_Title");

    public string GlobalHotKey
    {
        get => Settings.GlobalHotKey;
        set
        {
            Settings.GlobalHotKey = value;
            RaisePropertyChanged(() => GlobalHotKey);
        }
    }

    public string FullScreenHotKey
    {
        get => Settings.FullScreenHotKey;
        set
        {
            Settings.FullScreenHotKey = value;
            RaisePropertyChanged(() => FullScreenHotKey);
        }
    }

    public string RegionHotKey
    {
        get => Settings.RegionHotKey;
        set
        {
            Settings.RegionHotKey = value;
            RaisePropertyChanged(() => RegionHotKey);
        }
    }

    public string WindowHotKey
    {
        get => Settings.WindowHotKey;
        set
        {
            Settings.WindowHotKey = value;
            RaisePropertyChanged(() => WindowHotKey);
        }
    }
}
