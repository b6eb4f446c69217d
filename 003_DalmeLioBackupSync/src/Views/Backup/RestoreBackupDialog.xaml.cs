/*
 * Shows the restore-backup dialog, binding its XAML to the given view model before the XAML loads.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.Backup.Dialogs;

namespace DalmeLio.BackupSync.Views.Backup
{
	public partial class RestoreBackupDialog : UserControl
	{
		internal RestoreBackupDialog(RestoreBackupDialogVm vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
