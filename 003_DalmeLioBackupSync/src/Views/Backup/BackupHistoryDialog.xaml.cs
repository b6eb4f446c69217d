/*
 * Backup history dialog view whose constructor binds the supplied view model as data context
 * before loading the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using NeatView.Controls;
using DalmeLio.BackupSync.ViewModels.Backup.Dialogs;
using DalmeLio.Requests;
using DalmeLio.Dialogs;

namespace DalmeLio.BackupSync.Views.Backup
{
	public partial class BackupHistoryDialog : UserControl
	{
		internal BackupHistoryDialog(BackupHistoryDialogVm vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
