/*
 * Binds the default compression level and protection level to the view, reading and writing
 * through to the SettingsCompression object that the base page holds.
 */
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models.Settings;
using NeatView.Controls;
using Views;

namespace DalmeLio.ViewModels.Settings;

/// <summary>
/// Settings page: the default compression of transfers and backups (read by CompressionDialogVm).
/// </summary>
public class CompressionSettingsVm : DalmeLio.Dialogs.ViewModels.SettingsPageDialogViewModel<CompressionSettingsView, SettingsCompression>
{
    public override object Icon => FlatIcon.Get("Zip");

    public override string Title => Loc.Get("Settings_Compression_Title");

    /// <summary>
    /// Both setters write to Settings before notifying, so the stored value has already changed
    /// when the bindings read it again.
    /// </summary>
    public int CompressionLevel
    {
        get => Settings.CompressionLevel;
        set
        {
            Settings.CompressionLevel = value;
            RaisePropertyChanged(() => CompressionLevel);
        }
    }

    public int ProtectionLevel
    {
        get => Settings.ProtectionLevel;
        set
        {
            Settings.ProtectionLevel = value;
            RaisePropertyChanged(() => ProtectionLevel);
        }
    }
}
