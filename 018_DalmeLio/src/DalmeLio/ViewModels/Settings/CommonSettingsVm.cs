/*
 * Backs the general settings page: most bound properties read and write a field of the
 * SettingsCommon object and raise change notification so the view refreshes. Update state arrives
 * two ways: OnLoaded copies the update service's current version and applied flag, then
 * trigger-service subscriptions keep them current as update, download and refresh messages come
 * in, until OnClosing drops this instance's subscriptions. Toggling AutoStart writes or deletes a
 * Startup-folder shortcut, reverting the setting and showing an error dialog if that throws.
 * Choosing a language switches the localizer at once and raises a restart-needed flag.
 */
using NeatView.Misc;
using System.ComponentModel;
using System.Windows.Input;
using DalmeLio.Core.Localization;
using NeatView.Controls;
using DalmeLio.Models;
using NeatView.ViewModels;
using DalmeLio.Dialogs.ViewModels;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Windows;
using Squirrel;
using System.IO;
using TabsControlManager = NeatView.Controls.TabsControl.TabsControlManager;
using IWshRuntimeLibrary;
using DalmeLio.Core.Services;
using DalmeLio.Services;
using DalmeLio.Requests.HotKey;
using DalmeLio.Dialogs.Extras.ViewModels.LogViewer;
using DalmeLio.Dialogs.Extras.ViewModels;
using DalmeLio.Core.Misc;
using Views;

namespace DalmeLio.ViewModels.Settings
{
	public class CommonSettingsVm : SettingsPageDialogViewModel<CommonSettingsView, SettingsCommon>
	{
		/// <summary>
		/// Static, so the flag outlives this page instance and a reopened page still shows the
		/// restart hint; nothing in this class sets it back to false.
		/// </summary>
		private static bool _isRestartNeededForLanguage;
		#region Services

		/// <summary>
		/// Must be assigned before OnLoaded runs, since it subscribes through TriggerService and
		/// reads UpdateService there.
		/// </summary>
		public ITriggerService TriggerService { get; set; }
		public IUpdateService UpdateService { get; set; }
		public LogViewerSink LogViewerSink { get; set; }

		#endregion

		#region Ui

		public override string Title => Loc.Get("DALMELIO.I1llil1ll1l1");
		public override object Icon => FlatIcon.Get("NeatView/Feather/layout.png");

		/// <summary>
		/// Nullable, so a null setting is passed straight through to the view as an indeterminate
		/// value.
		/// </summary>
		public bool? MinimizeToTray
		{
			get { return Settings.MinimizeToTray; }
			set
			{
				Settings.MinimizeToTray = value;
				base.RaisePropertyChanged(() => MinimizeToTray); 
			}
		}
		public bool AutoStart
		{
			get { return Settings.AutoStart; }
			set 
			{ 
				Settings.AutoStart = value; 
				base.RaisePropertyChanged(() => AutoStart);
				// The setting is stored before the shortcut is touched; SetAutoStart flips it back
				// if creating or deleting the shortcut throws.
				SetAutoStart(value);
			}
		}
		public bool RestoreTabsOnStartup
		{
			get { return Settings.RestoreTabsOnStartup; }
			set
			{
				Settings.RestoreTabsOnStartup = value;
				base.RaisePropertyChanged(() => RestoreTabsOnStartup);
			}
		}

		bool _newVersionIsApplied;
		public bool IsNewVersionApplied
		{
			get { return _newVersionIsApplied; }
			set
			{
				// The equality check avoids repeat notifications when OnLoaded and
				// OnUpdateDownloaded copy an unchanged value from the update service.
				if (value == _newVersionIsApplied)
					return;
				_newVersionIsApplied = value; RaisePropertyChanged(() => IsNewVersionApplied);
			}
		}

		public bool AutoUpdates
		{
			get { return Settings.AutoUpdates; }
			set
			{
				Settings.AutoUpdates = value;
				base.RaisePropertyChanged(() => AutoUpdates);
			}
		}

		public bool ShowUpdateDetails
		{
			get { return Settings.ShowUpdateDetails; }
			set
			{
				Settings.ShowUpdateDetails = value;
				base.RaisePropertyChanged(() => ShowUpdateDetails);
			}
		}
		
		string _newVersion;
		public string NewAvailableVersion
		{
			get => _newVersion;
			private set
			{
				_newVersion = value;
				RaisePropertyChanged(() => NewAvailableVersion);
				// NewVersionText is derived from this value, so it must be re-raised too or the
				// view keeps the old text.
				RaisePropertyChanged(() => NewVersionText);
			}
		}

		public string NewVersionText
		{
			get
			{
				// For example "2.1.0" is inserted into the formatted message, while null or empty
				// falls back to the fixed message.
				if (!string.IsNullOrEmpty(NewAvailableVersion))
					return Loc.Get("DALMELIO.I1llIlililIl", NewAvailableVersion);
				return Loc.Get("DALMELIO.I1llIlililll");
			}
		}

		public string GlobalOpenHotKey
		{
			get { return Settings.GlobalOpenHotKey; }
			set
			{
				Settings.GlobalOpenHotKey = value;
				RaisePropertyChanged(()=>Settings.GlobalOpenHotKey);
				HotkeyManager.RegisterHotKey("Global Open Hot Key", value);
				// The new binding is registered at once, then in the background every hotkey is
				// unregistered, a one-second pause follows, and all are registered again from the
				// current settings.
				Task.Run(() =>
					{
						HotkeyManager.UnregisterAll();
						Thread.Sleep(1000);
						HotkeyManager.RegisterAll(Settings);
					});
			}
		}

		public bool IsRestartNeededForLanguage => _isRestartNeededForLanguage;

		public System.Collections.Generic.IReadOnlyList<LanguageInfo> AvailableLanguages => Loc.Current.AvailableLanguages;

		public LanguageInfo SelectedLanguage
		{
			get
			{
				// Matching ignores case, so a stored "EN" selects the entry with code "en"; with
				// no match the first language is shown, or null when the list is empty.
				var current = Settings.Language;
				foreach (var lang in AvailableLanguages)
				{
					if (string.Equals(lang.Code, current, System.StringComparison.OrdinalIgnoreCase))
						return lang;
				}
				return AvailableLanguages.Count > 0 ? AvailableLanguages[0] : null;
			}
			set
			{
				// Null and same-language selections return early, so re-selecting the current
				// language neither switches the localizer nor marks a restart.
				if (value == null) return;
				if (string.Equals(Settings.Language, value.Code, System.StringComparison.OrdinalIgnoreCase)) return;

				Settings.Language = value.Code;
				Loc.Current.SetLanguage(value.Code);
				_isRestartNeededForLanguage = true;
				RaisePropertyChanged(() => SelectedLanguage);
				RaisePropertyChanged(() => IsRestartNeededForLanguage);
				// NewVersionText is localized, so it is re-raised to pick up the new language.
				RaisePropertyChanged(() => NewVersionText);
			}
		}

		#endregion

		#region Ui Commands

		/// <summary>
		/// Each getter builds a new DelegateCommand on every read.
		/// </summary>
		public ICommand ShowLogViewerCommand => new DelegateCommand(ShowLogViewerHandler);
		public ICommand ShowActivityCommand => new DelegateCommand(() => ShowActivity?.Invoke(nameof(CommonSettingsVm)));
		public ICommand SendErrorLogCommand => new DelegateCommand(SendErrorLogHandler);

		public ICommand ShowFeedbackDialogCommand => new DelegateCommand(ShowFeedbackDialogHandler);

		/// <summary>
		/// Enabled only while a new version is known, no update is running and none has been
		/// applied yet.
		/// </summary>
		public ICommand UpdateNowCommand => new DelegateCommand(UpdateNowHandler, () => !string.IsNullOrEmpty(UpdateService.NewUpdateVersion) && !UpdateService.IsUpdateInProgress && !UpdateService.IsNewVersionApplied);
		public ICommand RestartCommand => new DelegateCommand(Restart);

		private async void Restart()
		{
			// Squirrel's RestartAppWhenExited arranges a relaunch after this process ends, so the
			// shutdown that follows restarts the app.
			await UpdateManager.RestartAppWhenExited();
			Application.Current.Shutdown();
		}


		#endregion

		#region Ui Handlers

		private void ShowLogViewerHandler()
		{
			TabsControlManager.Instance.Open(new LogViewerDialogViewModel(LogViewerSink).BuildUp());
		}

		private void SendErrorLogHandler()
		{
			var ticketVm = new ReportBugDialogViewModel().BuildUp();
			Dialog.Overlay.ShowDialog(new TitledDialogViewModel(ticketVm));
		}

		private void ShowFeedbackDialogHandler()
		{
			var dialogVm = new RatingDialogViewModel();
			Dialog.Overlay.ShowDialog(new TitledDialogViewModel(dialogVm));
		}

		void UpdateNowHandler()
		{
			UpdateService.Update();
			// Makes WPF re-evaluate CanExecute, so Update Now disables as soon as the service
			// reports an update in progress.
			CommandManager.InvalidateRequerySuggested();
		}

		#endregion

		#region Protected

		protected override Task OnLoaded()
		{
			// Subscriptions are registered against this instance so OnClosing can remove them all
			// with one call.
			TriggerService.Subscribe<UpdateAvailableMessage>(this, OnNewVersionAvailable);
			TriggerService.Subscribe<RefreshNotification>(this, Restart);
			TriggerService.Subscribe<ActivityNotification>(this, OnUpdateDownloaded);
			NewAvailableVersion = UpdateService.NewUpdateVersion;
			IsNewVersionApplied = UpdateService.IsNewVersionApplied;
			return base.OnLoaded();
		}

		private void OnUpdateDownloaded(ActivityNotification arg)
		{
			// The status-text change goes through GuiUtils.Invoke because it touches a UI element
			// from a message callback.
			GuiUtils.Invoke(() => Dialog.StatusText.Visibility = Visibility.Collapsed);
			IsNewVersionApplied = UpdateService.IsNewVersionApplied;
		}


		/// <summary>
		/// Hides the status text and asks the user; only a confirming answer calls the
		/// parameterless Restart.
		/// </summary>
		void Restart(RefreshNotification refreshNotification)
		{
			GuiUtils.Invoke(() =>
			{
				Dialog.StatusText.Visibility = Visibility.Collapsed;
				Dialog.Overlay.ShowDialog(DialogsUtil.QuestionV2("DALMELIO.I1l11Il11I1", () => Restart()));
			});
		}

		private void OnNewVersionAvailable(UpdateAvailableMessage updateAvailableMessage)
		{
			NewAvailableVersion = updateAvailableMessage.NewVersion;
		}

		protected override Task OnClosing(CancelEventArgs args)
		{
			// Without this the service would keep delivering messages to a closed page.
			TriggerService.UnsubscribeFromAll(this);
			return Task.CompletedTask;
		}
		#endregion

		#region Private

		/// <summary>
		/// The shortcut lives in the current user's Startup folder; enabling creates or overwrites
		/// it through the WSH COM object, disabling deletes it only if it exists.
		/// </summary>
		async void SetAutoStart(bool enabled)
		{
			try
			{
				string startup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "DalmeLio.lnk");

				if (enabled)
				{
					// Shortcut points to DalmeLio.exe in the DalmeLio folder under LocalApplicationData
					// and passes "minimized" as its argument.
					string target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DalmeLio", "DalmeLio.exe");

					var shell = new WshShell();

					IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(startup);
					shortcut.TargetPath = target;
					shortcut.Arguments = "minimized";
					shortcut.WorkingDirectory = Path.GetDirectoryName(target);

					shortcut.Save();
				}
				else
				{
					string target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "DalmeLio.lnk");
					if (System.IO.File.Exists(target))
					{
						System.IO.File.Delete(target);
					}
				}
			}
			catch (Exception e)
			{
				// Restores the previous value and notifies, so the checkbox returns to match the
				// shortcut state.
				Settings.AutoStart = !enabled;
				RaisePropertyChanged(() => AutoStart);
				Dialog.Overlay.ShowDialog(DialogsUtil.ErrorV2(e, "I1Il1i111I", "I1Il1I11ii"));
			}
		}
		#endregion


	}
}
