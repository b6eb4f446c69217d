/*
 * Source item selection dialog, bound to the wizard's source and target items page view model.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard;

namespace DalmeLio.BackupSync.Views.Backup
{
	internal partial class SelectSourceItemsDialog : UserControl
	{
		internal SelectSourceItemsDialog(SourceTargetItemsPageVm vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
