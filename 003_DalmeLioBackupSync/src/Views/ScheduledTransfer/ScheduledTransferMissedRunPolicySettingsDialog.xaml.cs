/*
 * User control whose internal constructor sets the passed view model as DataContext, then calls
 * InitializeComponent so the markup binds straight to it.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard.Settings;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer
{
    internal partial class ScheduledTransferMissedRunPolicySettingsDialog: UserControl
    {
        internal ScheduledTransferMissedRunPolicySettingsDialog(ScheduledTransferMissedRunPolicySettingsDialogVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
