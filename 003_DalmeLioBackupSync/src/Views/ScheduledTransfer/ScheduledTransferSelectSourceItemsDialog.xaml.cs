/*
 * User control whose internal constructor binds the given source and target items page view model
 * as DataContext, then loads its markup.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer
{
    internal partial class ScheduledTransferSelectSourceItemsDialog : UserControl
    {
        internal ScheduledTransferSelectSourceItemsDialog(ScheduledTransferSourceTargetItemsPageVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
