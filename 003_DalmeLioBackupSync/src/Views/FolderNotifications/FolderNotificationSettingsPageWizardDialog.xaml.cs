/*
 * Code-behind for the wizard's settings page, bound to the settings page view model passed in.
 */
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard;
using System.Windows.Controls;

namespace DalmeLio.BackupSync.Views.FolderNotifications
{
    /// <summary>
    /// Interaction logic for FolderNotificationSettingsPageWizardDialog.xaml
    /// </summary>
    partial class FolderNotificationSettingsPageWizardDialog : UserControl
    {
        internal FolderNotificationSettingsPageWizardDialog(FolderNotificationSettingsPageWizardVm vm)
        {
            // Ordered before InitializeComponent so the bindings attach to this view model while
            // the XAML is loaded.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
