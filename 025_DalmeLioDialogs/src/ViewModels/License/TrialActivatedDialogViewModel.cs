/*
 * Presents the trial-activated dialog from the given license info. It shows when the trial ends
 * and offers two actions: closing to get started, or opening the plans page in the default
 * browser.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.Views.License;
using DalmeLio.Models.License;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.License
{
    public class TrialActivatedDialogViewModel : DialogViewModel<TrialActivatedDialog>
    {
        private readonly LicenseInfo mInfo;

        public TrialActivatedDialogViewModel(LicenseInfo info)
        {
            mInfo = info;
        }

        public override string Title => Loc.Get("TrialActivatedDialog.DialogTitle");
        public override object Icon => FlatIcon.Get("AuthorizationRibbon");

        public ICommand GetStartedCommand => new DelegateCommand(GetStarted);
        public ICommand ComparePlansCommand => new DelegateCommand(ComparePlans);

        public string Expiration
        {
            get
            {
                // Computed on every read from the current local time, so the shown date is today
                // plus the remaining days. With 14 remaining days it reads two weeks from today,
                // and a null count falls back to 0, giving today.
                var time = DateTime.Now;
                return Utils.FormatLongDate(time.AddDays(mInfo.RemainingDays.GetValueOrDefault()));
            }
        }

        private void ComparePlans()
        {
            Process.Start(new ProcessStartInfo(ServiceEndpoints.BaseUrl + "/purchase") { UseShellExecute = true });
        }

        private void GetStarted()
        {
            CloseDialog(true);
        }
    }
}
