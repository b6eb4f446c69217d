/*
 * First wizard page. It picks the source files or folders and one target folder through two
 * item-button view models seeded from the shared item. Each selection change runs Validate again,
 * which rebuilds Messages. It adds a warning when source and target are in the same account, and
 * an error when another scheduled transfer already targets the same folder. Next is enabled only
 * when there is no error message and each side has at least one item. Pressing it writes the
 * selections back to the shared item, creates the settings page and closes the dialog.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.BackupSync.Views.ScheduledTransfer;
using GalaSoft.MvvmLight.Command;
using NeatView.Misc;
using NeatView.ViewModels;
using DalmeLio.Core.Localization;
using NeatView.Controls;
using System;
using System.Collections.Generic;
using Serilog;
using NeatView.Extent;
using DalmeLio.Browser;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard
{
   class ScheduledTransferSourceTargetItemsPageVm : WizardPageDialogViewModel<ScheduledTransferSelectSourceItemsDialog>, IWizardPage
   {
      #region Var

      private readonly AddNewScheduledTransferWizardContext _wizardContext;

      /// <summary>
      /// Other existing transfers used for the folder collision check; it is null when no list was
      /// passed, which turns the check off.
      /// </summary>
      private readonly List<ScheduledTransferItemVm> _otherItems;

      #endregion

      #region Properties

      /// <summary>
      /// Validate replaces the whole list and re-announces it, so bindings see a new list rather
      /// than changes in place.
      /// </summary>
      public List<UiMessage> Messages { get; private set; } = new List<UiMessage>();

      #endregion

      #region C'tor

      public ScheduledTransferSourceTargetItemsPageVm(AddNewScheduledTransferWizardContext wizardContext, ObservableCollection<ScheduledTransferItemVm> allItems)
      {
         _wizardContext = wizardContext;

         if (allItems != null)
         {
            // Items with the same name as the context model are left out, so in edit mode the
            // transfer being edited is not reported as colliding with its own target folder.
            _otherItems = allItems.Where(c => c.Name != wizardContext.Model.Name).ToList();
         }

         SourceItemsButtonViewModel = new ItemButtonViewModel(wizardContext.ScheduledTransferItem.SourceItems, wizardContext.ScheduledTransferItem.SourceParentFolder)
         {
            DialogOverlay = wizardContext.Overlay,
            DialogTitle = Loc.Get("ScheduledTransfer.Wizard.Source.SelectSourceTitle"),
            ItemSelectionMode = Browser.Browser.ItemSelectionMode.File | Browser.Browser.ItemSelectionMode.Directory,
         }.BuildUp();
         SourceItemsButtonViewModel.SelectionChanged += OnChanged;

         TargetFolderButtonViewModel = new ItemButtonViewModel(wizardContext.ScheduledTransferItem.TargetFolder, wizardContext.ScheduledTransferItem.TargetParentFolder)
         {
            DialogOverlay = wizardContext.Overlay,
            DialogTitle = Loc.Get("ScheduledTransfer.Wizard.Source.SelectTargetTitle"),
            ItemSelectionMode = Browser.Browser.ItemSelectionMode.Directory | Browser.Browser.ItemSelectionMode.SingleItem,
         }.BuildUp();
         TargetFolderButtonViewModel.SelectionChanged += OnChanged;
      }

      #endregion

      #region Prop

      [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
      public System.Windows.Input.ICommand GoNextCommand { get { return new DelegateCommand(OnGoNext, () => !Messages.Any(c => c.IsError) && SourceItemsButtonViewModel.Items.Any() && TargetFolderButtonViewModel.Items.Any()); } }

      public override string Title => Loc.Get(_wizardContext.IsEdit ? "ScheduledTransfer.Wizard.Title.Edit1" : "ScheduledTransfer.Wizard.Title.Create1");

      public override IWizardPage NextPage { get; set; }

      public ItemButtonViewModel SourceItemsButtonViewModel { get; }

      public ItemButtonViewModel TargetFolderButtonViewModel { get; }

      #endregion

      /// <summary>
      /// Selections stay in the button view models until this point; the shared item is updated
      /// only on Next, and TargetFolder becomes the first selected item or null.
      /// </summary>
      private void OnGoNext()
      {
         NextPage = new ScheduledTransferSettingsPageWizardVm(_wizardContext).BuildUp();

         _wizardContext.ScheduledTransferItem.SourceParentFolder = SourceItemsButtonViewModel.ParentFolder;
         _wizardContext.ScheduledTransferItem.SourceItems = SourceItemsButtonViewModel.Items;
         _wizardContext.ScheduledTransferItem.TargetParentFolder = TargetFolderButtonViewModel.ParentFolder;
         _wizardContext.ScheduledTransferItem.TargetFolder = TargetFolderButtonViewModel.Items.FirstOrDefault();

         CloseDialog(true);
      }

      #region Overrides

      public override List<MenuItem> Buttons
      {
         get
         {
            return new List<MenuItem>() { MenuItemFactory.Create(Loc.Get("Backup.Wizard.Btn.Next"), GoNextCommand) };
         }
      }

      #endregion

      #region Helper

      void OnChanged(object sender, EventArgs e)
      {
         Validate();
      }

      /// <summary>
      /// Validates once on load, so a preselected source and target, as in edit mode, show their
      /// messages before any change.
      /// </summary>
      protected override Task OnLoaded()
      {
         Validate();

         return Task.CompletedTask;
      }

      private void Validate()
      {
         List<UiMessage> messages = new List<UiMessage>();
         try
         {
            // Compared by account ID, and only when both accounts are non-null. The result is a
            // warning, so Next stays enabled.
            if (SourceItemsButtonViewModel.Account != null && TargetFolderButtonViewModel.Account != null && SourceItemsButtonViewModel.Account.ID == TargetFolderButtonViewModel.Account.ID)
            {
               messages.Add(UiMessage.AsWarning(Loc.Get("ScheduledTransfer.Wizard.Source.SameStorageWarning")));
            }

            // check if folder is colliding with another scheduled transfer item
            if (_otherItems != null && TargetFolderButtonViewModel.Item != null && _otherItems.Any(c => c.TargetFolder.ID == TargetFolderButtonViewModel.Item.ID && c.TargetFolder.AccountId == TargetFolderButtonViewModel.Item.AccountId))
            {
               // A collision needs both the same folder ID and the same account ID, so equal
               // folder IDs in different accounts pass.
               messages.Add(UiMessage.AsError(Loc.Get("ScheduledTransfer.Wizard.Source.FolderAlreadyUsed")));
            }
         }
         catch (Exception exc)
         {
            // The error is only logged; messages gathered before the exception are still published
            // below.
            Log.Error(exc, "Scheduled transfer creator target source items validation");
         }

         Messages = messages;
         RaisePropertyChanged(() => Messages);
      }

      #endregion
   }
}
