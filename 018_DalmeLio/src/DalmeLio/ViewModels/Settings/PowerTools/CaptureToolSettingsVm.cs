/*
 * Gives every capture tool's settings page the same four hotkey properties. TSettings is limited
 * to SettingsCaptureToolHotkeys so that Settings is sure to have them.
 */
using System.Windows.Controls;
using DalmeLio.Models;

namespace DalmeLio.ViewModels.Settings.PowerTools;

/// <summary>
/// Settings page of a capture tool's hotkeys (checked for clashes by the hotkeys page).
/// </summary>
public abstract class CaptureToolSettingsVm<TView, TSettings> : DalmeLio.Dialogs.ViewModels.SettingsPageDialogViewModel<TView, TSettings>
    where TView : UserControl
    where TSettings : SettingsCaptureToolHotkeys
{
    /// <summary>
    /// The model skips its own notification when the value is equal, but this setter still notifies
    /// for the page after every write.
    /// </summary>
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
