/*
 * First wizard page, where the user picks the source items and the target folder. Two picker
 * button models start from the backup's current selection, and each selection change runs
 * Validate. Validate sets a warning when source and target share an account, and an error when
 * another backup already uses the target folder. Next requires no errors and a non-empty selection
 * on both pickers, then copies the picked values back into the backup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.ViewModels;
using GalaSoft.MvvmLight.Command;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Backup.Wizard
{
	internal class SourceTargetItemsPageVm : WizardPageDialogViewModel<SelectSourceItemsDialog>, IWizardPage
	{
		private readonly AddNewWizardContext _wizardContext;
		private readonly List<BackupItemVm> _otherBackups;
		public List<UiMessage> Messages { get; private set; } = new List<UiMessage>();
		public SourceTargetItemsPageVm(AddNewWizardContext wizardContext, ObservableCollection<BackupItemVm> allBackups)
		{
			_wizardContext = wizardContext;
			if (allBackups != null) {
				// Other backups are matched by Name, so in edit mode the backup being edited is
				// left out. For example, with A and B while editing A, only B is checked. If
				// allBackups is null, the in-use check is skipped.
				_otherBackups = allBackups.Where(c => c.Name != wizardContext.Model.Name).ToList();
			}
			// Source picker: allows several files. Target picker below: a single folder, which can
			// be created from the picker.
			SourceItemsButtonViewModel = new ItemButtonViewModel(wizardContext.BackupItem.SourceItems, wizardContext.BackupItem.SourceParentFolder) {
				DialogOverlay = wizardContext.Overlay,
				DialogTitle = Loc.Get("Backup.Wizard.Source.SelectSourceTitle"),
				ItemSelectionMode = Browser.Browser.ItemSelectionMode.Multi | Browser.Browser.ItemSelectionMode.File
			}.BuildUp();
			// Selection changes run Validate again, so Messages and the Next button stay current.
			SourceItemsButtonViewModel.SelectionChanged += OnChanged;
			TargetFolderButtonViewModel = new ItemButtonViewModel(wizardContext.BackupItem.TargetFolder, wizardContext.BackupItem.TargetParentFolder) {
				DialogOverlay = wizardContext.Overlay,
				DialogTitle = Loc.Get("Backup.Wizard.Source.SelectTargetTitle"),
				ItemSelectionMode = Browser.Browser.ItemSelectionMode.Folder | Browser.Browser.ItemSelectionMode.Create
			}.BuildUp();
			TargetFolderButtonViewModel.SelectionChanged += OnChanged;
		}
		[Obfuscation(Exclude = true, Feature = "renaming")]
		public ICommand GoNextCommand => new DelegateCommand(OnGoNext, () => Messages.All(c => !c.IsError) && SourceItemsButtonViewModel.Items.Any() && TargetFolderButtonViewModel.Items.Any());
		public override string Title => _wizardContext.IsEdit ? Loc.Get("Backup.Wizard.Title.Edit1") : Loc.Get("Backup.Wizard.Title.Create1");
		public override IWizardPage NextPage { get; set; }
		public ItemButtonViewModel SourceItemsButtonViewModel { get; }
		public ItemButtonViewModel TargetFolderButtonViewModel { get; }
		private void OnGoNext()
		{
			// The settings page constructor receives the context. Selections are written into
			// BackupItem before CloseDialog runs.
			NextPage = new SettingsPageWizardVm(_wizardContext).BuildUp();
			_wizardContext.BackupItem.SourceParentFolder = SourceItemsButtonViewModel.ParentFolder;
			_wizardContext.BackupItem.SourceItems = SourceItemsButtonViewModel.Items;

			_wizardContext.BackupItem.TargetParentFolder = TargetFolderButtonViewModel.ParentFolder;
			// Only the first selected target item is kept.
			_wizardContext.BackupItem.TargetFolder = TargetFolderButtonViewModel.Items.FirstOrDefault();

			CloseDialog(true);
		}
		public override List<MenuItem> Buttons => new List<MenuItem>() {
			MenuItemFactory.Create(Loc.Get("Backup.Wizard.Btn.Next"), GoNextCommand)
		};
		private void OnChanged(object sender, EventArgs e)
		{
			Validate();
		}
		protected override Task OnLoaded()
		{
			Validate();
			return Task.CompletedTask;
		}
		private void Validate()
		{
			List<UiMessage> messages = new List<UiMessage>();
			try {
				// The account check runs only when both pickers have an account. Equal IDs produce
				// a warning only.
				if (SourceItemsButtonViewModel.Account != null && TargetFolderButtonViewModel.Account != null) {
					// Check if source and target storage is the same
					if (SourceItemsButtonViewModel.Account.ID == TargetFolderButtonViewModel.Account.ID) {
						messages.Add(UiMessage.AsWarning(Loc.Get("Backup.Wizard.Source.SameStorageWarning")));
					}
				}

				// Check if backup target is already used
				if (_otherBackups != null && TargetFolderButtonViewModel.Item != null) {
					// A folder counts as in use only when both its ID and its AccountId match
					// another backup's target folder.
					if (_otherBackups.Any(c => c.TargetFolder.ID == TargetFolderButtonViewModel.Item.ID && c.TargetFolder.AccountId == TargetFolderButtonViewModel.Item.AccountId)) {
						messages.Add(UiMessage.AsError(Loc.Get("Backup.Wizard.Source.FolderAlreadyUsed")));
					}
				}
			} catch (Exception e) {
				// An exception is logged, and any messages found before it are still published
				// below.
				Serilog.Log.Error(e, "Backup creator target source items validation");
			}
			// A new list is assigned and the change raised by hand, because List does not notify
			// the bindings.
			Messages = messages;
			RaisePropertyChanged(() => Messages);
		}
	}
}
