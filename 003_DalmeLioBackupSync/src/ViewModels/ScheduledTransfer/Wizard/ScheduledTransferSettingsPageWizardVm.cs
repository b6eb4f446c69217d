/*
 * Second wizard page. It hosts five accordion sections for launch type, behavior, compression,
 * missed-run policy and notifications, all bound to the context's ScheduledTransferItem, so their
 * edits land directly on the shared item. Next is enabled while every section reports IsValid.
 * Pressing it makes each section refresh its errors before the finalize page is created and this
 * dialog closes.
 */
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Requests.Services;
using DalmeLio.BackupSync.Views.ScheduledTransfer;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard.Settings;
using GalaSoft.MvvmLight.Command;
using NeatView.Misc;
using NeatView.ViewModels;
using System.Collections.Generic;
using NeatView.Extent;
using System.Collections.ObjectModel;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard
{
   class ScheduledTransferSettingsPageWizardVm : WizardPageDialogViewModel<ScheduledTransferSettingsPageWizardDialog>, IWizardPage
   {
      #region Var

      private readonly AddNewScheduledTransferWizardContext _wizardContext;

      #endregion

      #region C'tor

      public ScheduledTransferSettingsPageWizardVm(AddNewScheduledTransferWizardContext wizardContext)
      {
         _wizardContext = wizardContext;
         Items = new ObservableCollection<AccordionPageDialogViewModel>();
      }

      #endregion

      #region Prop

      [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
      public IScheduledTransferRequestsService ScheduledTransferRequestsService { get; set; }

      [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
      public RelayCommand SubmitCommand { get; set; }

      public override string Title => Loc.Get(_wizardContext.IsEdit ? "ScheduledTransfer.Wizard.Title.Edit2" : "ScheduledTransfer.Wizard.Title.Create2");

      [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
      public System.Windows.Input.ICommand GoNextCommand { get { return new DelegateCommand(OnGoNext, () => Items.All(c => c.IsValid)); } }

      public ObservableCollection<AccordionPageDialogViewModel> Items { get; }

      public override IWizardPage NextPage { get; set; }

      #endregion


      protected override Task OnLoaded()
      {
         // The launch section gets a function rather than the overlay itself, so
         // Dialog.SubDialogOverlay is read when the function is called, not here. This section
         // starts expanded.
         Items.Add(new ScheduledTransferLaunchTypeSettingsDialogVm(_wizardContext.ScheduledTransferItem, () => Dialog.SubDialogOverlay) { IsExpanded = true });
         Items.Add(new ScheduledTransferBehaviorSettingsDialogVm(_wizardContext.ScheduledTransferItem));
         // Compression also receives IsEdit. The compression and notifications sections go through
         // BuildUp before they are added.
         Items.Add(new ScheduledTransferCompressionSettingsDialogVm(_wizardContext.ScheduledTransferItem, _wizardContext.IsEdit).BuildUp());
         Items.Add(new ScheduledTransferMissedRunPolicySettingsDialogVm(_wizardContext.ScheduledTransferItem));
         Items.Add(new ScheduledTransferNotificationsSettingsDialogVm(_wizardContext.ScheduledTransferItem).BuildUp());

         return base.OnLoaded();
      }

      /// <summary>
      /// Sections are refreshed in list order, and the loop stops at the first one whose
      /// RefreshErrors returns false, leaving later sections unrefreshed on that attempt. NextPage
      /// is set only when all sections pass.
      /// </summary>
      private async void OnGoNext()
      {
         foreach (AccordionPageDialogViewModel item in Items)
         {
            if (!item.RefreshErrors())
            {
               return;
            }
         }

         NextPage = new ScheduledTransferFinalizePageWizardVm(_wizardContext).BuildUp();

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
   }
}
