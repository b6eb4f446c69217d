/*
 * Hosts a folder notification dialog bound to the view model it is given.
 */
using DalmeLio.BackupSync.ViewModels.FolderNotifications;
using System.Windows.Controls;

namespace DalmeLio.BackupSync.Views.FolderNotifications
{
    /// <summary>
    /// Interaction logic for FolderNotificationDialog.xaml
    /// </summary>
    partial class FolderNotificationDialog : UserControl
    {
        internal FolderNotificationDialog(FolderNotificationDialogVm vm)
        {
            // Assigned before InitializeComponent so bindings built while the XAML loads resolve
            // against the view model at once.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
