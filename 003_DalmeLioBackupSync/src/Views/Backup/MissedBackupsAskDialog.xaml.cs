/*
 * Missed backups prompt view, bound to the supplied view model before its layout loads.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.Backup.Dialogs;

namespace DalmeLio.BackupSync.Views.Backup
{
	public partial class MissedBackupsAskDialog : UserControl
	{
		internal MissedBackupsAskDialog(MissedBackupsAskDialogVm vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
