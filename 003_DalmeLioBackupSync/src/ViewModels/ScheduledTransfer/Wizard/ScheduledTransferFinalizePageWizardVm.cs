/*
 * Last wizard page. It collects the transfer name and the run-immediately choice, previews the
 * next launch, and submits the shared context item. Errors for a blank name, a missing future date
 * and a failed request are all stored under the Name key. They therefore appear beside the name
 * field and, through HasErrors, disable SubmitCommand. In edit mode, submitting calls Update with
 * the new and old models; otherwise it calls Add with the RunImmediately flag. The dialog closes
 * only after the request completes without throwing.
 */
using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Requests.Services;
using DalmeLio.BackupSync.Views.ScheduledTransfer;
using NeatView.Misc;
using NeatView.ViewModels;
using System.Collections.Generic;
using NeatView.Extent;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard
{
   class ScheduledTransferFinalizePageWizardVm : WizardPageDialogViewModel<ScheduledTransferFinalizePageWizardDialog>, IWizardPage
   {
      #region Var

      private readonly AddNewScheduledTransferWizardContext _wizardContext;
      private bool _runImmediately;

      #endregion

      #region C'tor

      public ScheduledTransferFinalizePageWizardVm(AddNewScheduledTransferWizardContext wizardContext)
      {
         _wizardContext = wizardContext;
         // Can execute only while no validation error is recorded.
         SubmitCommand = new DelegateCommand(OnSubmit, () => !HasErrors);
         Vm = wizardContext.ScheduledTransferItem;
      }

      #endregion

      #region Prop

      public ScheduledTransferItemVm Vm { get; }

      [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
      public IScheduledTransferRequestsService ScheduledTransferRequestsService { get; set; }

      [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
      public DelegateCommand SubmitCommand { get; set; }

      public override string Title => Loc.Get(_wizardContext.IsEdit ? "ScheduledTransfer.Wizard.Title.Edit3" : "ScheduledTransfer.Wizard.Title.Create3");

      public override IWizardPage NextPage { get; set; }

      public bool IsCreation => !_wizardContext.IsEdit;

      /// <summary>
      /// Changing the value clears the Name errors when the name is non-blank, because the
      /// missing-date error filed under Name does not apply when running immediately. NextLaunch is
      /// re-announced because its text depends on this flag.
      /// </summary>
      public bool RunImmediately
      {
         get => _runImmediately;
         set
         {
            if (value == _runImmediately)
            {
               return;
            }

            _runImmediately = value;
            if (!string.IsNullOrWhiteSpace(Name))
            {
               ClearErrors(nameof(Name));
            }
            RaisePropertyChanged(nameof(RunImmediately));
            RaisePropertyChanged(() => NextLaunch);
         }
      }

      /// <summary>
      /// Order of precedence: run immediately, then manual launch, then a missing next launch
      /// (shown as the future-date message), then the formatted date.
      /// </summary>
      public string NextLaunch
      {
         get
         {
            if (RunImmediately)
            {
               return Loc.Get("ScheduledTransfer.Wizard.Finalize.NextRun.Immediately");
            }

            if (Vm.LaunchType == LaunchType.Manual)
            {
               return Loc.Get("ScheduledTransfer.Wizard.Finalize.NextRun.Manual");
            }

            if (!Vm.NextLaunch.HasValue)
            {
               return Loc.Get("ScheduledTransfer.Wizard.Launch.OnDateFutureRequired");
            }

            return DalmeLio.Core.Base.Utils.FormatDate(Vm.NextLaunch);
         }
      }

      /// <summary>
      /// Writes straight to the shared Vm. A blank or whitespace-only value records an error. Any
      /// other value clears all Name errors, including those from the date check or a failed
      /// request.
      /// </summary>
      public string Name
      {
         get => Vm.Name;
         set
         {
            if (value == Vm.Name)
            {
               return;
            }

            Vm.Name = value;

            if (string.IsNullOrWhiteSpace(value))
            {
               AddError(nameof(Name), Loc.Get("ScheduledTransfer.Wizard.Finalize.NameRequired"));
            }
            else
            {
               ClearErrors(nameof(Name));
            }

            RaisePropertyChanged(nameof(Name));
         }
      }

      #endregion

      /// <summary>
      /// Checks the name again, since the user may never have edited it. For a scheduled on-day
      /// launch that is not run immediately, a null NextLaunch stops the submission. Example: OnDay
      /// with no next launch and RunImmediately false gives an error and sends nothing; the same
      /// settings with RunImmediately true are sent.
      /// </summary>
      private async void OnSubmit()
      {
         if (string.IsNullOrWhiteSpace(Name))
         {
            AddError(nameof(Name), "Name is required");
            return;
         }

         ClearErrors(nameof(Name));

         if (!RunImmediately && Vm.LaunchType == LaunchType.Scheduled && Vm.ScheduleType == ScheduleType.OnDay)
         {
            if (!Vm.NextLaunch.HasValue)
            {
               AddError(nameof(Name), Loc.Get("ScheduledTransfer.Wizard.Launch.OnDateFutureRequired"));
               return;
            }
         }

         try
         {
            if (_wizardContext.IsEdit)
            {
               // update
               await ScheduledTransferRequestsService.Update(_wizardContext.Model, _wizardContext.OldModel);
            }
            else
            {
               // create new
               await ScheduledTransferRequestsService.Add(_wizardContext.Model, RunImmediately);
            }
         }
         catch (Exception ex)
         {
            // The dialog stays open with the exception message under the name field. The next
            // valid Name edit, or a RunImmediately change with a non-blank name, clears it.
            AddError(nameof(Name), ex.Message);
            return;
         }

         CloseDialog(true);
      }

      #region Overrides

      public override List<MenuItem> Buttons
      {
         get
         {
            // A single finish button, labelled Update or Create by mode, styled as primary and
            // bound to SubmitCommand.
            MenuItem finish = MenuItemFactory.Create(Loc.Get(_wizardContext.IsEdit ? "Backup.Wizard.Btn.Update" : "Backup.Wizard.Btn.Create"), SubmitCommand);
            finish.SetValue(ButtonExtensions.ButtonColorProperty, NeatView.Enum.ButtonColor.Primary);

            return new List<MenuItem>() { finish };
         }
      }

      #endregion
   }
}
