/*
 * User control whose public constructor sets the given view model as DataContext, then calls
 * InitializeComponent so its bindings resolve against it.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Dialogs;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer
{
    public partial class ScheduledTransfersMayBeMissedWarningDialog: UserControl
    {
        public ScheduledTransfersMayBeMissedWarningDialog(ScheduledTransfersMayBeMissedWarningDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
