/*
 * User control that sets the passed view model as DataContext before loading its markup; the
 * internal constructor keeps creation inside this assembly.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer
{
    internal partial class ScheduledTransferFinalizePageWizardDialog : UserControl
    {
        internal ScheduledTransferFinalizePageWizardDialog(ScheduledTransferFinalizePageWizardVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
