/*
 * Code-behind for the dialog that asks about missed folder notification runs, bound to its view
 * model.
 */
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Dialogs;
using System.Windows.Controls;

namespace DalmeLio.BackupSync.Views.FolderNotifications
{
    /// <summary>
    /// Interaction logic for FolderNotificationMissedAskDialog.xaml
    /// </summary>
    public partial class FolderNotificationMissedAskDialog : UserControl
    {
        internal FolderNotificationMissedAskDialog(FolderNotificationMissedAskDialogVm vm)
        {
            // Set before InitializeComponent so bindings created during loading use this view
            // model immediately.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
