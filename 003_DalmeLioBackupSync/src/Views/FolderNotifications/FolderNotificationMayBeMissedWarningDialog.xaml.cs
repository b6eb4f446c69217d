/*
 * Code-behind for the may-be-missed warning dialog, bound to a
 * FolderNotificationScheduleWarningDialogVm.
 */
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Dialogs;
using System.Windows.Controls;

namespace DalmeLio.BackupSync.Views.FolderNotifications
{
    /// <summary>
    /// Interaction logic for FolderNotificationMayBeMissedWarningDialog.xaml
    /// </summary>
    public partial class FolderNotificationMayBeMissedWarningDialog : UserControl
    {
        /// <summary>
        /// This constructor is public, unlike most sibling dialogs, and still requires the view
        /// model instance.
        /// </summary>
        public FolderNotificationMayBeMissedWarningDialog(FolderNotificationScheduleWarningDialogVm vm)
        {
            // Set ahead of InitializeComponent so the XAML bindings resolve against the view model
            // at once.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
