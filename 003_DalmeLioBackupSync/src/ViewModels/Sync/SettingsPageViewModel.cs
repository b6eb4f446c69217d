/*
 * Sync settings page titled "Sync"; DialogViewModel opens it by pushing this type in a
 * ShowSettingsPageNotification.
 */
using DalmeLio.BackupSync.Views.Sync;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Sync
{
    public class SettingsPageViewModel : SettingsDialogViewModel<SettingsDialog>
    {
        public override string Title { get { return "Sync"; } }
    }
}
