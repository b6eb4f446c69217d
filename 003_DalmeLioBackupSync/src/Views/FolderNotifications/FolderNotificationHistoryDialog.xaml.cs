/*
 * Code-behind for the folder notification history dialog, bound to the supplied history view
 * model.
 */
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Dialogs;
using System.Windows.Controls;

namespace DalmeLio.BackupSync.Views.FolderNotifications
{
    /// <summary>
    /// Interaction logic for FolderNotificationHistoryDialog.xaml
    /// </summary>
    public partial class FolderNotificationHistoryDialog : UserControl
    {
        internal FolderNotificationHistoryDialog(FolderNotificationHistoryDialogVm vm)
        {
            // Set first so bindings made during InitializeComponent resolve against the view
            // model.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
