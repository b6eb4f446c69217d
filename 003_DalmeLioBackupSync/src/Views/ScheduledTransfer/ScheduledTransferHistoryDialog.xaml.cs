/*
 * User control whose internal constructor sets the given view model as DataContext ahead of
 * InitializeComponent, so its bindings resolve at once.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Dialogs;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer
{
    public partial class ScheduledTransferHistoryDialog: UserControl
    {
        internal ScheduledTransferHistoryDialog(ScheduledTransferHistoryDialogVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
