/*
 * Shared state for the add and edit scheduled transfer wizard. Every page reads and writes the
 * same ScheduledTransferItem, and the final page uses IsEdit and OldModel to choose between create
 * and update.
 */
using System;
using DalmeLio.Core.Base;
using DalmeLio.Models.ScheduledTransfer;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard
{
   internal sealed class AddNewScheduledTransferWizardContext : WizardContext
   {
      #region Prop

      public bool IsEdit { get; private set; }

      public ScheduledTransferItemVm ScheduledTransferItem { get; set; }

      public ScheduledTransferItem Model => ScheduledTransferItem.Model;

      public SubDialogOverlay Overlay { get; set; }

      public ScheduledTransferItem OldModel { get; }

      #endregion

      #region C'tor

      // Add new
      public AddNewScheduledTransferWizardContext()
      {
         // New items default to a daily schedule one hour from now. TimeOfDay wraps, so at 23:30
         // both the daily and weekly times become 00:30. ScheduleWeeklyDays holds today's
         // DayOfWeek value plus one: a Wednesday (3) gives "4" and a Sunday (0) gives "1".
         ScheduledTransferItem = new ScheduledTransferItemVm(new ScheduledTransferItem())
         {
            LaunchType = LaunchType.Scheduled,
            ScheduleType = ScheduleType.Daily,
            ScheduleDailyAt = DateTime.Now.AddHours(1).TimeOfDay,
            ScheduleWeeklyAt = DateTime.Now.AddHours(1).TimeOfDay,
            ScheduleWeeklyDays = $"{((int)DateTime.Now.DayOfWeek + 1)}",
            ScheduleEvery = TimeSpan.FromMinutes(90),
            ScheduleEveryStartingTime = DateTime.Now.TimeOfDay.Add(TimeSpan.FromMinutes(90)),
            IsCompressionEnabled = false,
            OnTargetFileExists = OnTargetFileExistsAction.Overwrite
         };

      }

      // Edit
      public AddNewScheduledTransferWizardContext(ScheduledTransferItemVm item)
      {
         // OldModel keeps item.Model, while the wizard edits a view model built over the JsonClone
         // result. Both are passed to Update at the end.
         OldModel = item.Model;
         ScheduledTransferItem = new ScheduledTransferItemVm(DalmeLio.Core.Base.Utils.JsonClone<ScheduledTransferItem>(OldModel));
         IsEdit = true;
      }

      #endregion
   }
}
