/*
 * Notifications settings dialog view: the constructor sets the supplied view model as data
 * context, then loads the XAML layout bound to it.
 */
using System.Windows.Controls;
using NeatView.Controls;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings;
using Keys = DalmeLio.Translations.TranslationsKeys.Backup.Wizard.Pages.Settings;

namespace DalmeLio.BackupSync.Views.Backup
{
	internal partial class NotificationsSettingsDialog : UserControl
	{
		internal NotificationsSettingsDialog(NotificationsSettingsDialogVm vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
