/*
 * User control whose internal constructor binds the supplied view model as DataContext, then loads
 * the markup; it can only be created from inside this assembly.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard.Settings;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer
{
    internal partial class ScheduledTransferBehaviorSettingsDialog : UserControl
    {
        internal ScheduledTransferBehaviorSettingsDialog(ScheduledTransferBehaviorSettingsDialogVm viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
