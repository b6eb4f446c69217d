/*
 * User control that binds the passed wizard page view model as DataContext in an internal
 * constructor before its markup loads.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer
{
    internal partial class ScheduledTransferSettingsPageWizardDialog : UserControl
    {
        internal ScheduledTransferSettingsPageWizardDialog(ScheduledTransferSettingsPageWizardVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
