/*
 * User control that takes its view model through an internal constructor and sets it as
 * DataContext before InitializeComponent builds the bindings.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard.Settings;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer
{
    internal partial class ScheduledTransferCompressionSettingsDialog : UserControl
    {
        internal ScheduledTransferCompressionSettingsDialog(ScheduledTransferCompressionSettingsDialogVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
