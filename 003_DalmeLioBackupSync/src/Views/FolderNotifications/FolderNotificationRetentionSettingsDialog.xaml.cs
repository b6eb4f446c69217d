/*
 * Code-behind for the retention settings dialog, bound to the retention settings view model it
 * receives.
 */
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard.Settings;
using System.Windows.Controls;

namespace DalmeLio.BackupSync.Views.FolderNotifications
{
    /// <summary>
    /// Interaction logic for FolderNotificationRetentionSettingsDialog.xaml
    /// </summary>
    partial class FolderNotificationRetentionSettingsDialog : UserControl
    {
        internal FolderNotificationRetentionSettingsDialog(FolderNotificationRetentionSettingsDialogVm vm)
        {
            // Comes first so bindings set up during InitializeComponent find the view model
            // straight away.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
