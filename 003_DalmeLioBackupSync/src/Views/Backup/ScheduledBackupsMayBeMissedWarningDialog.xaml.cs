/*
 * Warning dialog view about scheduled backups that may be missed: the constructor sets the
 * supplied view model as data context, then loads the layout.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.Backup.Dialogs;
using Keys = DalmeLio.Translations.TranslationsKeys.Backup.Dialogs.ScheduledBackupsMayBeMissedWarningDialog;

namespace DalmeLio.BackupSync.Views.Backup
{
	public partial class ScheduledBackupsMayBeMissedWarningDialog : UserControl
	{
		public ScheduledBackupsMayBeMissedWarningDialog(
			ScheduledBackupsMayBeMissedWarningDialogViewModel vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
