/*
 * User control with a public constructor that sets the given view model as DataContext before
 * InitializeComponent builds its bindings.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer
{
    public partial class ScheduledTransferSettingsDialog : UserControl
    {
        public ScheduledTransferSettingsDialog(ScheduledTransferSettingsVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
