/*
 * Code-behind for the launch type settings dialog, taking its view model through the constructor.
 */
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard.Settings;
using System.Windows.Controls;

namespace DalmeLio.BackupSync.Views.FolderNotifications
{
    /// <summary>
    /// Interaction logic for FolderNotificationLaunchTypeSettingsDialog.xaml
    /// </summary>
    partial class FolderNotificationLaunchTypeSettingsDialog : UserControl
    {
        internal FolderNotificationLaunchTypeSettingsDialog(FolderNotificationLaunchTypeSettingsDialogVm vm)
        {
            // Comes before InitializeComponent so bindings created while loading XAML already see
            // this view model.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
