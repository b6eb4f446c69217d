/*
 * Missed run policy settings dialog view: the constructor sets the given view model as data
 * context, then builds the XAML layout whose bindings read from it.
 */
using System.Windows.Controls;
using NeatView.Controls;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings;
using Keys = DalmeLio.Translations.TranslationsKeys.Backup.Wizard.Pages.
	Settings.MissedRunPolicySettings;

namespace DalmeLio.BackupSync.Views.Backup
{
	internal partial class MissedRunPolicySettingsDialog : UserControl
	{
		internal MissedRunPolicySettingsDialog(MissedRunPolicySettingsDialogVm vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
