/*
 * Code-behind for the source item selection dialog, bound to a
 * FolderNotificationsSourceTargetItemsPageVm.
 */
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard;
using System.Windows.Controls;

namespace DalmeLio.BackupSync.Views.FolderNotifications
{
    /// <summary>
    /// Interaction logic for FolderNotificationSelectSourceItemsDialog.xaml
    /// </summary>
    partial class FolderNotificationSelectSourceItemsDialog : UserControl
    {
        internal FolderNotificationSelectSourceItemsDialog(FolderNotificationsSourceTargetItemsPageVm vm)
        {
            // Set before InitializeComponent so bindings created while the XAML loads resolve
            // against this view model.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
