/*
 * Encryption settings dialog view: the constructor sets the given view model as data context, then
 * loads the XAML layout that binds to it.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings;
using DalmeLio.Common;
using Keys = DalmeLio.Translations.TranslationsKeys.Backup.Wizard.Pages.Settings;

namespace DalmeLio.BackupSync.Views.Backup
{
	internal partial class EncryptionSettingsDialog : UserControl
	{
		internal EncryptionSettingsDialog(EncryptionSettingsDialogVm vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
