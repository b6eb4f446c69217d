/*
 * Code-behind for the missed-run policy settings dialog, taking its view model through the
 * constructor.
 */
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard.Settings;
using System.Windows.Controls;

namespace DalmeLio.BackupSync.Views.FolderNotifications
{
    /// <summary>
    /// Interaction logic for FolderNotificationMissedRunPolicySettingsDialog.xaml
    /// </summary>
    partial class FolderNotificationMissedRunPolicySettingsDialog : UserControl
    {
        internal FolderNotificationMissedRunPolicySettingsDialog(FolderNotificationMissedRunPolicySettingsDialogVm vm)
        {
            // Assigned before InitializeComponent so the bindings built while the XAML loads
            // resolve against this view model.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
