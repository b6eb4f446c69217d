/*
 * Code-behind for the events settings dialog, whose view model arrives through the constructor.
 */
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard.Settings;
using System.Windows.Controls;

namespace DalmeLio.BackupSync.Views.FolderNotifications
{
    /// <summary>
    /// Interaction logic for FolderNotificationEventsSettingsDialog.xaml
    /// </summary>
    partial class FolderNotificationEventsSettingsDialog : UserControl
    {
        internal FolderNotificationEventsSettingsDialog(FolderNotificationEventsSettingsDialogVm vm)
        {
            // Setting DataContext first lets the XAML bindings find the view model while
            // InitializeComponent builds them.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
