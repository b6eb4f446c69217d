/*
 * Builds the dialog shown when moving to the free plan, with a title and body that depend on
 * whether this is the first launch. Continue closes with true at once on first launch; on later
 * launches it first asks for confirmation in an overlay. Cancel closes with false.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.Views.License;
using NeatView.Misc;
using NeatView.Thread;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.License
{
    public class SwitchToFreePlanDialogViewModel : DialogViewModel<SwitchToFreePlanDialog>
    {
        public SwitchToFreePlanDialogViewModel(bool isFirstLaunch)
        {
            IsFirstLaunch = isFirstLaunch;
        }

        public override string Title => IsFirstLaunch ? Loc.Get("SwitchToFreePlan.Title") : Loc.Get("SwitchToFreePlan.Title2");
        /// <summary>
        /// The condition is negated here, so Body1 goes with the first launch and Body2 with later
        /// launches, the same split as Title.
        /// </summary>
        public string SwitchToFreeBody => !IsFirstLaunch ? Loc.Get("SwitchToFreePlan.Body2", 3) : Loc.Get("SwitchToFreePlan.Body1", 3);
        public bool IsFirstLaunch { get; }

        /// <summary>
        /// Each read of these properties creates a new command object.
        /// </summary>
        public ICommand CancelCommand => new DelegateCommand(Cancel);
        public ICommand ContinueCommand => new DelegateCommand(Continue);
        public ICommand ComparePlansCommand => new DelegateCommand(ComparePlans);

        private void ComparePlans()
        {
            Process.Start(new ProcessStartInfo(ServiceEndpoints.BaseUrl + "/purchase") { UseShellExecute = true });
        }

        private async void Continue()
        {
            if (IsFirstLaunch)
            {
                await CloseDialog(true);
            } else
            {
                var result = new TextMessageDialogViewModel(Loc.Get("SwitchToFreePlan.Body3", 3), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                await Dialog.Overlay.ShowDialog(result);
                // Closes with true only when the user picked OK in the confirmation; any other
                // result closes with false.
                await CloseDialog(result.Result == MessageBoxResult.OK);
            }
        }

        private void Cancel()
        {
            CloseDialog(false);
        }
    }
}
