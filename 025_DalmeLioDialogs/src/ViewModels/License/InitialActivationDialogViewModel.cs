/*
 * Runs the first-run licensing dialog, which cannot be dismissed until the user starts a trial,
 * switches to the free plan or activates a license key. Each command opens child dialogs on the
 * same overlay, calls the licensing service and, only after success, lifts PreventClose and closes
 * itself. Failures or cancellations leave this dialog open and blocking.
 */
using System;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Views.License;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.License
{
    public class InitialActivationDialogViewModel : DialogViewModel<InitialActivationDialog>
    {
        public InitialActivationDialogViewModel()
        {
            // Starts blocked so the user has to pick one of the three paths.
            PreventClose = true;
        }

        public override string Title => Loc.Get("InitialActivation2.Title");

        /// <summary>
        /// The literal 3 and the trial length fill placeholders in the localized text.
        /// </summary>
        public string InitialActivationBody => Loc.Get("InitialActivation2.Body", 3, ServiceEndpoints.TrialDays);

        public string TrialButtonTitle => Loc.Get("TrialActivation2.Button", ServiceEndpoints.TrialDays);

        public string InitialActivationFreeBody => Loc.Get("InitialActivation2.BodyFree", 3);

        public override object Icon => FlatIcon.Get("MIT_Info");

        public ILicensingService LicensingService { get; set; }

        public ILogger<InitialActivationDialogViewModel> Logger { get; set; }

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public ICommand ActivateTrialCommand => new DelegateCommand(async () =>
        {
            var dialog = new BusyDialogViewModel();

            try
            {
                // Deliberately not awaited: the busy overlay stays up while activation runs, and
                // awaiting it would wait for the overlay to close.
                Dialog.Overlay.ShowDialog(dialog);

                await LicensingService.ActivateTrial();
                // The busy overlay is closed before the confirmation so the two are not stacked.
                await dialog.Close();

                var info = await LicensingService.GetInfo();
                var trialDialog = new TrialActivatedDialogViewModel(info).BuildUp();

                await Dialog.Overlay.ShowDialog(trialDialog.AsTitleDialog());

                // Reached only after the confirmation dialog returns; any exception above skips
                // this and keeps the dialog blocking.
                PreventClose = false;

                await CloseDialog();
            }
            catch (Exception ex)
            {
                await dialog.Close();

                // API error code 1001 gets its own trial-already-used dialog, and every other
                // exception gets the generic activation error.
                if (ex is WebApiException { Code: 1001 })
                    await Dialog.Overlay.ShowDialog(new TrialAlreadyUsedDialogViewModel().AsTitleDialog());
                else
                    await Dialog.Overlay.ShowDialog(DialogsUtil.ErrorV2(ex, "Common.ActivationFailed", "Common.ActivationFailedBody"));
            }
        });

        public ICommand UseFreeVersionCommand => new DelegateCommand(async () =>
        {
            var dialog = new SwitchToFreePlanDialogViewModel(isFirstLaunch: true);

            await Dialog.Overlay.ShowDialog(dialog.AsTitleDialog());

            // Declining the confirmation returns with this dialog still blocking.
            if (!dialog.DialogResult)
                return;

            await LicensingService.SwitchToFree();

            PreventClose = false;

            await CloseDialog();
        });

        public ICommand EnterLicenseKeyCommand => new DelegateCommand(async () =>
        {
            var dialog = new BusyDialogViewModel();

            try
            {
                var licenseKeyPrompt = new LicenseKeyPromptDialogViewModel();

                await Dialog.Overlay.ShowDialog(licenseKeyPrompt.AsTitleDialog());

                // A cancelled prompt returns before the busy overlay is ever shown.
                if (!licenseKeyPrompt.DialogResult)
                    return;

                Dialog.Overlay.ShowDialog(dialog);

                await LicensingService.Activate(licenseKeyPrompt.Text);
                await dialog.Close();

                var info = await LicensingService.GetInfo();
                var licenseDialog = new LicenseActivatedViewModel(info).BuildUp();

                await Dialog.Overlay.ShowDialog(licenseDialog.AsTitleDialog());

                PreventClose = false;

                await CloseDialog();
            }
            catch (Exception ex)
            {
                await dialog.Close();

                // Unlike the trial path, no error code is singled out here.
                await Dialog.Overlay.ShowDialog(DialogsUtil.ErrorV2(ex, "Common.ActivationFailed", "Common.ActivationFailedBody"));
            }
        });
    }
}
