/*
 * Backs a debug settings page whose commands call other services directly: sample bell
 * notifications, stopping the HTTP server, forcing license states and a forced garbage collection,
 * plus one stage-builds toggle stored in SettingsDebug. Release notes are requested over HTTP for
 * the running version; a returned URL opens in the main window's sub-dialog overlay, otherwise an
 * information message is shown.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models;
using DalmeLio.Requests.Extensions;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using TabsControlManager = NeatView.Controls.TabsControl.TabsControlManager;
using DalmeLio.Core.Services;
using DalmeLio.Models.Notifications;
using NeatView.Views;
using RalroRel;
using RalroRel.HttpServer;
using DalmeLio.ViewModels;
using Views;

namespace DalmeLio.ViewModels.Settings
{
	public class DebugSettingsVm : SettingsPageDialogViewModel<DebugSettingsView, SettingsDebug>
	{
		public ITriggerService TriggerService { get; set; }
		
		public override string Title => Loc.Get("DALMELIO.I1llIlil11Il");

		public override object Icon => FlatIcon.Get("NeatView/Feather/cpu.png");

		public ILicensingService LicenseService { get; set; }

		public ICommand SpawnNotificationsCommand => new DelegateCommand(CreateNotifications);

		private void CreateNotifications()
		{
			// Sends one notification per type with identical title and text, so the three styles
			// appear side by side.
			TriggerService.SendBellNotification(NotificationType.Information, "Information", "simple test");
			TriggerService.SendBellNotification(NotificationType.Failed, "Information", "simple test");
			TriggerService.SendBellNotification(NotificationType.Succeeded, "Information", "simple test");
		}

		public ICommand StopServerCommand => new DelegateCommand(()=> HttpServer.Stop());

		public ICommand ShowReleaseNotesCommand => new DelegateCommand(async ()=> await ShowReleaseNotesHandler());

		private async Task ShowReleaseNotesHandler()
		{
			// The running version goes into the query string; the response text is parsed as JSON
			// into a UrlContainer.
			string currentVersion = AppInfoProvider.Instance.Version;
			var client = new RalroRel.HttpClient("http://updates.example/dalmelio/r.php?v=" + currentVersion, "Request Open Release Notes");
			await client.GetResponseAsync(true);

			var response = CommonHelper.ParseJsonObject<UrlContainer>(client.ResponseText);
			// A null or empty Url in the response leads to the information dialog instead of the
			// release-notes view.
			if (!string.IsNullOrEmpty(response.Url))
			{
				var openReleaseNotesDialog = new TitledDialogViewModel(new UpdateDetailsDialogViewModel(response.Url).BuildUp(), hasCaption: true);
				SubDialogOverlay.ShowDialog(openReleaseNotesDialog);
			}
			else
			{
				Dialog.SubDialog.ShowDialog(DialogsUtil.Information(Loc.Get("DALMELIO.I1lll1i1lI1I")));
			}
		}

		/// <summary>
		/// Looked up on each read from the current main window; null when that window is not a
		/// TabbedWindow.
		/// </summary>
		private SubDialogOverlay SubDialogOverlay => (System.Windows.Application.Current.MainWindow as TabbedWindow)?.SubDialogOverlay;


		public ICommand ClearLicenseCommand => new DelegateCommand(ClearLicenseHandler);

		private void ClearLicenseHandler()
		{
			LicenseService.Clear();
		}

		public ICommand DowngradeToFreeLicenseCommand => new DelegateCommand(DowngradeToFreeLicenseHandler);

		private void DowngradeToFreeLicenseHandler()
		{
			LicenseService.SwitchToFree();
		}

		public ICommand SetToExpiredSubscriptionLicenseCommand => new DelegateCommand(SetToExpiredSubscriptionLicenseHandler);

		private void SetToExpiredSubscriptionLicenseHandler()
		{
			LicenseService.SetToExpiredLicense();
		}

		public ICommand ResetCurrentTrialLicenseCommand => new DelegateCommand(ResetCurrentTrialLicenseHandler);

		private void ResetCurrentTrialLicenseHandler()
		{
			LicenseService.ResetCurrentTrial();
		}

		public ICommand ExpireCurrentTrialLicenseCommand => new DelegateCommand(ExpireCurrentTrialLicenseHandler);

		private void ExpireCurrentTrialLicenseHandler()
		{
			LicenseService.ExpireCurrentTrial();
		}

		public ICommand SetToInvalidLicenseCommand => new DelegateCommand(SetToInvalidLicenseHandler);

		private void SetToInvalidLicenseHandler()
		{
			// Overwrites the stored license key with a freshly generated random GUID string.
			SettingsService.GetSettings<SettingsLicense>().LicenseKey = Guid.NewGuid().ToString();
		}

		public ICommand GCCollectCommand => new DelegateCommand(GCCollectHandler);

		private void GCCollectHandler()
		{
			// Forces an immediate, blocking collection of all generations.
			GC.Collect();
		}

		public bool AllowStageBuilds
		{
			get { return Settings.AllowStageBuilds; }
			set
			{
				Settings.AllowStageBuilds = value;
				RaisePropertyChanged(() => AllowStageBuilds);
			}
		}
	}
}
