/*
 * Settings page of the backup wizard, bound to its view model before the XAML layout loads.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard;

namespace DalmeLio.BackupSync.Views.Backup
{
	internal partial class SettingsPageWizardDialog : UserControl
	{
		internal SettingsPageWizardDialog(SettingsPageWizardVm vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
