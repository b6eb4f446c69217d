/*
 * Code-behind for the wizard's finalize page, bound to the finalize page view model it is given.
 */
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard;
using System.Windows.Controls;

namespace DalmeLio.BackupSync.Views.FolderNotifications
{
    /// <summary>
    /// Interaction logic for FolderNotificationFinalizePageWizardDialog.xaml
    /// </summary>
    partial class FolderNotificationFinalizePageWizardDialog : UserControl
    {
        internal FolderNotificationFinalizePageWizardDialog(FolderNotificationFinalizePageWizardVm vm)
        {
            // Ordered before InitializeComponent so the page's bindings attach to this view model
            // as soon as they are created.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
