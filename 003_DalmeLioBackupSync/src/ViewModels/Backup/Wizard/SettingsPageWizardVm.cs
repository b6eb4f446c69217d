/*
 * Second wizard page, which gathers the six settings sections for one backup into an accordion.
 * Next is enabled while every section reports valid. On Next, each section checks itself again in
 * order, and only if all of them pass does the page create the finalize page and close.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings;
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Requests.Services;
using GalaSoft.MvvmLight.Command;
using NeatView.Extent;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Backup.Wizard
{
	internal class SettingsPageWizardVm : WizardPageDialogViewModel<SettingsPageWizardDialog>, IWizardPage
	{
		private readonly AddNewWizardContext _wizardContext;
		public SettingsPageWizardVm(AddNewWizardContext wizardContext)
		{
			_wizardContext = wizardContext;
			Items = new ObservableCollection<AccordionPageDialogViewModel>();
		}
		[Obfuscation(Exclude = true, Feature = "renaming")]
		public IBackupRequestsService BackupRequestsService { get; set; }
		[Obfuscation(Exclude = true, Feature = "renaming")]
		public RelayCommand SubmitCommand { get; set; }
		public override string Title => _wizardContext.IsEdit ? Loc.Get("Backup.Wizard.Title.Edit2") : Loc.Get("Backup.Wizard.Title.Create2");
		[Obfuscation(Exclude = true, Feature = "renaming")]
		public ICommand GoNextCommand => new DelegateCommand(OnGoNext, () => Items.All(c => c.IsValid));
		public ObservableCollection<AccordionPageDialogViewModel> Items { get; }
		public override IWizardPage NextPage { get; set; }
		protected override Task OnLoaded()
		{
			// Only the launch section starts expanded. Every section shares the same BackupItem
			// instance from the context.
			Items.Add(new LaunchTypeSettingsDialogVm(_wizardContext.BackupItem) { IsExpanded = true });
			// BuildUp is called on the sections whose properties must be filled in, such as the
			// compression section's SettingsService.
			Items.Add(new EncryptionSettingsDialogVm(_wizardContext.BackupItem).BuildUp());
			Items.Add(new CompressionSettingsDialogVm(_wizardContext.BackupItem, _wizardContext.IsEdit).BuildUp());
			Items.Add(new MissedRunPolicySettingsDialogVm(_wizardContext.BackupItem));
			Items.Add(new RetentionSettingsDialogVm(_wizardContext.BackupItem));
			Items.Add(new NotificationsSettingsDialogVm(_wizardContext.BackupItem).BuildUp());
			return base.OnLoaded();
		}

		private async void OnGoNext()
		{
			foreach (AccordionPageDialogViewModel item in Items) {
				// Stops at the first section that fails, so the sections after it are not
				// refreshed on this click.
				if (!item.RefreshErrors()) {
					return;
				}
			}
			// NextPage is assigned before CloseDialog, so it is already set when the dialog
			// closes.
			NextPage = new FinalizePageWizardVm(_wizardContext).BuildUp();
			CloseDialog(true);
		}
		public override List<MenuItem> Buttons => new List<MenuItem>() {
			MenuItemFactory.Create(Loc.Get("Backup.Wizard.Btn.Next"), GoNextCommand)
		};
	}
}
