/*
 * Launch type settings dialog view: the constructor assigns the given view model as data context,
 * then builds the XAML layout bound to it.
 */
using System.Windows.Controls;
using NeatView.Controls;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings;
using DalmeLio.Common;
using Keys = DalmeLio.Translations.TranslationsKeys.Backup.Wizard.Pages.Settings;

namespace DalmeLio.BackupSync.Views.Backup
{
	internal partial class LaunchTypeSettingsDialog : UserControl
	{
		internal LaunchTypeSettingsDialog(LaunchTypeSettingsDialogVm vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
