/*
 * Exposes three app settings for binding. Each property reads from and writes straight to the
 * SettingsApps object that the base page holds, then raises a change notification for the view.
 */
using DalmeLio.Apps.Settings;
using DalmeLio.Core.Localization;
using NeatView.Controls;
using Views;

namespace DalmeLio.ViewModels.Settings;

/// <summary>
/// Settings page: the settings of the apps that open files (020 AppsManager and the apps read them).
/// </summary>
public class AppsSettingsVm : DalmeLio.Dialogs.ViewModels.SettingsPageDialogViewModel<AppsSettingsView, SettingsApps>
{
    public override object Icon => FlatIcon.Get("Apps");

    public override string Title => Loc.Get("Settings_Apps_Title");

    /// <summary>
    /// Each setter first writes to Settings and then notifies, even when the value has not changed,
    /// so the bindings always re-read the stored value.
    /// </summary>
    public bool AllowTextEditorOpenAnyFile
    {
        get => Settings.AllowTextEditorOpenAnyFile;
        set
        {
            Settings.AllowTextEditorOpenAnyFile = value;
            RaisePropertyChanged(() => AllowTextEditorOpenAnyFile);
        }
    }

    public bool DefaultUseGoogleDocsForGoogleDrive
    {
        get => Settings.DefaultUseGoogleDocsForGoogleDrive;
        set
        {
            Settings.DefaultUseGoogleDocsForGoogleDrive = value;
            RaisePropertyChanged(() => DefaultUseGoogleDocsForGoogleDrive);
        }
    }

    /// <summary>
    /// Any int is stored as it is given, and this page applies no range to the font size.
    /// </summary>
    public int MonacoEditorFontSize
    {
        get => Settings.MonacoEditorFontSize;
        set
        {
            Settings.MonacoEditorFontSize = value;
            RaisePropertyChanged(() => MonacoEditorFontSize);
        }
    }
}
