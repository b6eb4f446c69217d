/*
 * Code-behind for the folder notification settings dialog, bound to the settings view model it
 * receives.
 */
using DalmeLio.BackupSync.ViewModels.FolderNotifications;
using System.Windows.Controls;

namespace DalmeLio.BackupSync.Views.FolderNotifications
{
    /// <summary>
    /// Interaction logic for FolderNotificationSettingsDialog.xaml
    /// </summary>
    public partial class FolderNotificationSettingsDialog : UserControl
    {
        internal FolderNotificationSettingsDialog(FolderNotificationSettingsVm vm)
        {
            // Set before InitializeComponent so the dialog's bindings see the view model from
            // creation.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
