/*
 * Binds the recent-files settings dialog to a settings page view model whose title comes from the
 * localized string table.
 */
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.ViewModels.Options;
using DalmeLio.Dialogs.Views.RecentFiles;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.RecentFiles;

public class RecentFilesSettingsPageViewModel : SettingsDialogViewModel<RecentFilesSettingsDialog>
{
    public RecentFilesSettingsPageViewModel()
    {
    }
    
    public override string Title => Loc.Get("recent_files_settings_title");
}
