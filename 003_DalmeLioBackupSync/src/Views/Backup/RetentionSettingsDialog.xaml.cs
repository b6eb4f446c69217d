/*
 * Retention settings dialog view: the constructor binds the given view model as data context
 * before building its XAML layout.
 */
using System.Windows.Controls;
using NeatView.Controls;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings;
using DalmeLio.Common;
using Keys = DalmeLio.Translations.TranslationsKeys.Backup.Wizard.Pages.Settings;

namespace DalmeLio.BackupSync.Views.Backup
{
	internal partial class RetentionSettingsDialog : UserControl
	{
		internal RetentionSettingsDialog(RetentionSettingsDialogVm vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
