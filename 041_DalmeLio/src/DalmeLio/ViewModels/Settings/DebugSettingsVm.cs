/*
 * Backs a debug settings page whose commands run developer actions: sending sample bell
 * notifications, stopping the HTTP server, opening release notes, forcing garbage collection and
 * changing license state. The license commands are async void handlers that pass their task to
 * RunWithErrorDialog, so a failure shows an error dialog instead of escaping the command. Two of
 * them write to the SettingsLicense object taken from SettingsService and clear its
 * LastValidatedOnServer. AllowStageBuilds reads and writes the page's SettingsDebug object
 * directly.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using App.Views;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models;
using DalmeLio.Models.Notifications;
using DalmeLio.Requests.Extensions;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.Views;
using RalroRel;
using RalroRel.HttpServer;
using Newtonsoft.Json;

namespace DalmeLio.ViewModels.Settings
{
    public class DebugSettingsVm : SettingsPageDialogViewModel<DebugSettingsView, SettingsDebug>
    {
        public ITriggerService TriggerService { get; set; }

        public override string Title => Loc.Get("Debug");

        public override object Icon => FlatIcon.Get("bug");

        public ILicensingService LicenseService { get; set; }

        /// <summary>
        /// Each command getter from here on builds a new DelegateCommand on every read, bound to
        /// one private handler.
        /// </summary>
        public ICommand SpawnNotificationsCommand => new DelegateCommand(SpawnNotifications);

        public ICommand StopServerCommand => new DelegateCommand(StopServer);

        public ICommand ClearLicenseCommand => new DelegateCommand(ClearLicense);

        private void StopServer()
        {
            HttpServer.Stop();
        }

        public ICommand ShowReleaseNotesCommand => new DelegateCommand(ShowReleaseNotes);

        public ICommand SetToExpiredSubscriptionLicenseCommand => new DelegateCommand(SetToExpiredLicense);

        public ICommand ResetCurrentTrialLicenseCommand => new DelegateCommand(ResetCurrentTrialLicense);

        public ICommand ExpireCurrentTrialLicenseCommand => new DelegateCommand(ExpireCurrentTrial);

        public ICommand SetToInvalidLicenseCommand => new DelegateCommand(SetToInvalidLicense);

        public ICommand GCCollectCommand => new DelegateCommand(GCCollect);

        public bool AllowStageBuilds
        {
            get => Settings.AllowStageBuilds;
            // Raises change notification on every set, even when the value is unchanged.
            set
            {
                Settings.AllowStageBuilds = value;
                RaisePropertyChanged(() => AllowStageBuilds);
            }
        }

        /// <summary>
        /// Sends one notification for each of Information, Warning and Error, with the same text in
        /// both string arguments.
        /// </summary>
        private void SpawnNotifications()
        {
            TriggerService.SendBellNotification(NotificationType.Information, "Very random message", "Very random message");
            TriggerService.SendBellNotification(NotificationType.Warning, "Very random message", "Very random message");
            TriggerService.SendBellNotification(NotificationType.Error, "Very random message", "Very random message");
        }

        /// <summary>
        /// The request URL joins a string-table prefix with the app version. A null or empty Url in
        /// the parsed response leads to an information dialog instead of opening a page. Failures
        /// here do not pass through RunWithErrorDialog.
        /// </summary>
        private async void ShowReleaseNotes()
        {
            HttpClient c = new HttpClient($"{StringTable.Lookup(807483786)}{AppInfoProvider.Instance.Version}", "app/fix/github/fetch/releasenotes");
            await c.GetResponseAsync(true);
            UrlSetting releaseNotes = CommonHelper.ParseJsonObject<UrlSetting>(c.ResponseText);

            if (!string.IsNullOrEmpty(releaseNotes.Url))
            {
                // UseShellExecute set to true lets the shell open the URL with its default handler
                // rather than treating it as an executable.
                Process.Start(new ProcessStartInfo(releaseNotes.Url) { UseShellExecute = true });
            }
            else
            {
                Dialog.DialogOverlay.ShowDialog(DialogsUtil.Information(Loc.Get("DevVersionCanOnlyUpdateFromMasterBranches")), false);
            }
        }

        private void ClearLicense()
        {
            LicenseService.Clear();
        }

        private async void SetToExpiredLicense()
        {
            await RunWithErrorDialog("Could not set to expired license", SetLicenseExpired);
        }

        private async void ResetCurrentTrialLicense()
        {
            await RunWithErrorDialog("Could not reset trial license", ResetCurrentTrial);
        }

        private async void ExpireCurrentTrial()
        {
            await RunWithErrorDialog("Could not expire trial license", ExpireTrialLicense);
        }

        private async void SetToInvalidLicense()
        {
            await RunWithErrorDialog("Could not set license", RegenerateLicenseKey);
        }

        /// <summary>
        /// Catches any exception from awaiting the operation, including one thrown synchronously
        /// when it is invoked, and shows it in an error dialog titled with the caption.
        /// </summary>
        private async Task RunWithErrorDialog(string caption, Func<Task> operation)
        {
            try
            {
                await operation();
            }
            catch (Exception ex)
            {
                await Dialog.DialogOverlay.ShowDialog(DialogsUtil.ErrorV2(ex, caption), false);
            }
        }

        private void GCCollect()
        {
            // Forces a blocking collection of all generations.
            GC.Collect();
        }

        private Task SetLicenseExpired()
        {
            return LicenseService.SetToExpiredLicense();
        }

        /// <summary>
        /// The stored validation timestamp is cleared only after the service reset completes. If
        /// the reset throws, this step is skipped and the exception reaches RunWithErrorDialog.
        /// </summary>
        private async Task ResetCurrentTrial()
        {
            await LicenseService.ResetCurrentTrial();
            SettingsLicense settings = SettingsService.GetSettings<SettingsLicense>();
            settings.LastValidatedOnServer = null;
        }

        private Task ExpireTrialLicense()
        {
            return LicenseService.ExpireCurrentTrial();
        }

        /// <summary>
        /// Replaces the key with a random GUID string and clears the validation timestamp before
        /// awaiting Check, so Check runs against the new key.
        /// </summary>
        private async Task RegenerateLicenseKey()
        {
            SettingsLicense settings = SettingsService.GetSettings<SettingsLicense>();
            settings.LicenseKey = Guid.NewGuid().ToString();
            settings.LastValidatedOnServer = null;
            await LicenseService.Check();
        }
    }
}
