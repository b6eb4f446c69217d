/*
 * Finalize page of the backup wizard: the constructor binds the supplied view model as data
 * context before the XAML layout is built.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard;
using DalmeLio.BackupSync.Views.Converters;
using DalmeLio.BackupSync.Views.FolderNotifications.Converters;
using Keys = DalmeLio.Translations.TranslationsKeys.Backup.Wizard.Pages.Review;

namespace DalmeLio.BackupSync.Views.Backup
{
	internal partial class FinalizePageWizardDialog : UserControl
	{
		internal FinalizePageWizardDialog(FinalizePageWizardVm vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
