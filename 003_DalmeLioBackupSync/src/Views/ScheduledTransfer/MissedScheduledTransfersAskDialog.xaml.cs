/*
 * User control whose constructor sets the given view model as DataContext before loading the
 * markup, so its bindings see the view model from the start.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Dialogs;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer
{
    public partial class MissedScheduledTransfersAskDialog : UserControl
    {
        internal MissedScheduledTransfersAskDialog(MissedScheduledTransfersAskDialogVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
