/*
 * User control that receives its view model through an internal constructor and binds it as
 * DataContext before the markup and its bindings are built.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard.Settings;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer
{
    internal partial class ScheduledTransferLaunchTypeSettingsDialog : UserControl
    {
        internal ScheduledTransferLaunchTypeSettingsDialog(ScheduledTransferLaunchTypeSettingsDialogVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
