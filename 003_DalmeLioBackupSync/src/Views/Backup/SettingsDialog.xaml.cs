/*
 * Backup settings dialog view, bound to the supplied settings view model before its layout loads.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.Backup;

namespace DalmeLio.BackupSync.Views.Backup
{
	public partial class SettingsDialog : UserControl
	{
		internal SettingsDialog(BackupSettingsVm vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
