/*
 * First wizard page, with two folder pickers seeded from the context item and opened on the
 * context overlay. NEXT is enabled only while both pickers hold at least one entry. Pressing it
 * writes the picks into the shared context item, sets the settings page as NextPage and closes
 * this page with a true result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using DalmeLio.BackupSync.Views.Sync.Wizard;
using DalmeLio.Browser.Browser;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.ViewModels;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Sync.Wizard
{
    internal class SelectSourceTargetFoldersWizardPageViewModel :
        WizardPageDialogViewModel<SelectSourceTargetFoldersDialog>, IWizardPage
    {
        private readonly AddNewWizardContext _wizardContext;

        public SelectSourceTargetFoldersWizardPageViewModel(
            AddNewWizardContext wizardContext)
        {
            _wizardContext = wizardContext;

            // Seeding with the item's current folders makes an edit start from the saved choice,
            // while a new item starts from whatever a blank SyncItem holds.
            SourceFolderButtonViewModel = new ItemButtonViewModel(
                    wizardContext.Item.SourceFolder,
                    wizardContext.Item.SourceParentFolder)
            {
                DialogOverlay = wizardContext.Overlay,
                ItemSelectionMode = ItemSelectionMode.EntireSource,
                DialogTitle = "Please select files and folders to backup"
            }.BuildUp();

            TargetFolderButtonViewModel = new ItemButtonViewModel(
                    wizardContext.Item.TargetFolder,
                    wizardContext.Item.TargetParentFolder)
            {
                DialogOverlay = wizardContext.Overlay,
                ItemSelectionMode = ItemSelectionMode.EntireSource,
                DialogTitle = "Please select target folder"
            }.BuildUp();
        }

        [Obfuscation(Exclude = true, Feature = "renaming")]
        public ICommand GoNextCommand
        {
            get
            {
                // Built on each read. CanExecute needs both pickers non-empty; for example, a
                // chosen source with no target keeps NEXT disabled.
                return new DelegateCommand(OnGoNext, () => SourceFolderButtonViewModel.Items.Any() && TargetFolderButtonViewModel.Items.Any());
            }
        }

        public ItemButtonViewModel SourceFolderButtonViewModel { get; }

        public ItemButtonViewModel TargetFolderButtonViewModel { get; }

        private void OnGoNext()
        {
            // The next page holds the same context object, so the folder values written below are
            // the ones it later saves.
            NextPage = new SettingsPageWizardViewModel(_wizardContext).BuildUp();

            _wizardContext.Item.SourceParentFolder = SourceFolderButtonViewModel.ParentFolder;
            // Only the first selected entry is kept: picking three folders stores the first and
            // drops the other two.
            _wizardContext.Item.SourceFolder = SourceFolderButtonViewModel.Items.FirstOrDefault();

            _wizardContext.Item.TargetParentFolder = TargetFolderButtonViewModel.ParentFolder;
            _wizardContext.Item.TargetFolder = TargetFolderButtonViewModel.Items.FirstOrDefault();

            CloseDialog(true);
        }

        public override string Title
        {
            get
            {
                // Uses the same title logic as the settings page, driven by the context's IsEdit.
                return _wizardContext.IsEdit ? "Edit Sync" : "Create Sync";
            }
        }

        public override IWizardPage NextPage { get; set; }

        public override List<MenuItem> Buttons
        {
            get
            {
                return new List<MenuItem>
                {
                    MenuItemFactory.Create("NEXT", GoNextCommand, null),
                };
            }
        }
    }
}
