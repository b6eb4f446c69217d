/*
 * A settings page for general options: most properties read and write the shared SettingsCommon
 * object, and some setters also act on the system, such as the logon shortcut, the skin, the
 * global hotkey and the UI language. Commands open the log viewer and the bug-report and feedback
 * dialogs, copy the user database out, stage an imported one, and start or finish an update.
 * OnLoaded subscribes to three trigger notification types and copies the update service's current
 * state. OnClosing drops those subscriptions. TriggerService and UpdateService must be assigned
 * before the page loads, because OnLoaded dereferences both.
 */
using App.Views;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.Extras.ViewModels;
using DalmeLio.Dialogs.Extras.ViewModels.LogViewer;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Core.Base;
using DalmeLio.Models;
using DalmeLio.Services;
using Microsoft.WindowsAPICodePack.Dialogs;
using NeatView.Controls;
using NeatView.Controls.TabsControl;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;


namespace DalmeLio.ViewModels.Settings
{
    public class CommonSettingsVm : SettingsPageDialogViewModel<CommonSettingsView, SettingsCommon>
    {
        #region Constructors

        public CommonSettingsVm() { }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Assigned from outside after construction; OnLoaded, OnClosing and the hotkey setter call
        /// it without a null check.
        /// </summary>
        public DalmeLio.Core.Services.ITriggerService TriggerService
        {
            get => _triggerService;
            set => _triggerService = value;
        }

        /// <summary>
        /// Source of update state: the version found, whether an update is running and whether one
        /// is applied.
        /// </summary>
        public IUpdateService UpdateService
        {
            get => _updateService;
            set => _updateService = value;
        }

        public LogViewerSink LogViewerSink
        {
            get => _logViewerSink;
            set => _logViewerSink = value;
        }

        public override string Title => Loc.Get("Common");

        public override object Icon => FlatIcon.Get("Gears");


        /// <summary>
        /// Reports the bitness of the operating system, not of this process.
        /// </summary>
        public bool Is64BitSystem => Environment.Is64BitOperatingSystem;

        public bool? MinimizeToTray
        {
            get => Settings.MinimizeToTray;
            set
            {
                Settings.MinimizeToTray = value;
                // Raises the change on every set, even when the value is unchanged.
                this.RaisePropertyChanged(() => MinimizeToTray);
            }
        }

        public bool AutoStart
        {
            get => Settings.AutoStart;
            set
            {
                Settings.AutoStart = value;
                RaisePropertyChanged(() => this.AutoStart);

                // Runs after the setting is stored and the change is raised. If the shortcut work
                // fails, ConfigureAutoStart writes the setting back, so the bound checkbox returns
                // to its old state.
                ConfigureAutoStart(value);
            }
        }

        public bool IsNewVersionApplied
        {
            get => _isNewVersionApplied;
            set
            {
                // The guard keeps repeated notifications carrying the same state from raising
                // PropertyChanged again.
                if (value == _isNewVersionApplied)
                {
                    return;
                }

                _isNewVersionApplied = value;
                RaisePropertyChanged(nameof(IsNewVersionApplied));
            }
        }

        public bool AutoUpdates
        {
            get => Settings.AutoUpdates;
            set
            {
                Settings.AutoUpdates = value;
                RaisePropertyChanged(() => this.AutoUpdates);
            }
        }

        public bool ShowUpdateDetails
        {
            get => Settings.ShowUpdateDetails;
            set
            {
                Settings.ShowUpdateDetails = value;
                RaisePropertyChanged(() => this.ShowUpdateDetails);
            }
        }


        public bool AutoChangeTheme
        {
            get => Settings.AutoChangeTheme;
            set
            {
                // Turning the option on when it is already on does not re-apply the skin.
                if (Settings.AutoChangeTheme == value)
                {
                    return;
                }

                Settings.AutoChangeTheme = value;

                if (value)
                {
                    // The light skin is used for hours 7 through 18 and the dark one otherwise.
                    // For example, 18:59 has hour 18 and gives the light skin, 19:00 gives the
                    // dark one, and 06:30 gives the dark one. Turning the option off keeps
                    // whatever skin is current.
                    AppSkin.Current.ChangeSkin(DateTime.Now.Hour < 19 && DateTime.Now.Hour >= 7 ? "Sugarpuffs.ftpieskin" : "DarkCode.ftpieskin");
                }

                RaisePropertyChanged(() => this.AutoChangeTheme);
            }
        }

        public string NewAvailableVersion
        {
            get => _newAvailableVersion;
            private set
            {
                _newAvailableVersion = value;
                RaisePropertyChanged(() => NewAvailableVersion);
            }
        }

        public string GlobalOpenHotKey
        {
            get => Settings.GlobalOpenHotKey;
            set
            {
                Settings.GlobalOpenHotKey = value;
                RaisePropertyChanged(() => Settings.GlobalOpenHotKey);
                // Registers the new key combination under a fixed name, then pushes HotkeyChanged
                // on a thread-pool task, so the setter returns without waiting for the
                // subscribers.
                HotkeyManager.RegisterHotKey(StringTable.Lookup(807485030), value);

                _ = Task.Run(() => { TriggerService.Push(new HotkeyChanged()); });
            }
        }

        /// <summary>
        /// Backed by a static field, so the restart hint still shows if this page is closed and
        /// reopened in the same process.
        /// </summary>
        public bool IsRestartNeededForLanguage => _isRestartNeededForLanguage;

        public System.Collections.Generic.IReadOnlyList<LanguageInfo> AvailableLanguages => Loc.Current.AvailableLanguages;

        public LanguageInfo SelectedLanguage
        {
            // Matching ignores case, so a stored "EN" selects a language with code "en". An
            // unknown code falls back to the first language, and an empty list gives null.
            get
            {
                string current = Settings.Language;
                foreach (LanguageInfo language in AvailableLanguages)
                {
                    if (string.Equals(language.Code, current, StringComparison.OrdinalIgnoreCase))
                    {
                        return language;
                    }
                }

                return AvailableLanguages.Count > 0 ? AvailableLanguages[0] : null;
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                // Do nothing if language unchanged
                if (string.Equals(Settings.Language, value.Code, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                Settings.Language = value.Code;

                // Switch language immediately so the rest of the UI updates, but
                // the user must restart for everything (bindings, media buttons…)
                // to pick up the new culture cleanly.
                Loc.Current.SetLanguage(value.Code);
                _isRestartNeededForLanguage = true;

                RaisePropertyChanged(() => SelectedLanguage);
                RaisePropertyChanged(() => IsRestartNeededForLanguage);
            }
        }

        #region Commands

        /// <summary>
        /// Each read builds a new command object around the same method.
        /// </summary>
        public ICommand ShowLogViewerCommand => new DelegateCommand(ShowLogViewer);
        public ICommand SendErrorLogCommand => new DelegateCommand(SendErrorLog);
        public ICommand ShowFeedbackDialogCommand => new DelegateCommand(ShowFeedbackDialog);
        public ICommand ExportDalmelioDataCommand => new DelegateCommand(ExportDalmelioData);
        public ICommand ImportDalmelioDataCommand => new DelegateCommand(ImportDalmelioData);
        /// <summary>
        /// The button is enabled only while CanUpdateNow returns true; UpdateNow asks WPF to
        /// evaluate that again.
        /// </summary>
        public ICommand UpdateNowCommand => new DelegateCommand(UpdateNow, CanUpdateNow);
        public ICommand RestartCommand => new DelegateCommand(Restart);


        #endregion Commands
        #endregion Properties
        #region Methods

        private async void Restart()
        {
            // The relaunch is set up before Shutdown ends this process; Squirrel's restart waits
            // for the current process to exit before starting the app again.
            await Squirrel.UpdateManager.RestartAppWhenExited();
            System.Windows.Application.Current.Shutdown();
        }

        private void ShowLogViewer()
        {
            // The viewer is built on the shared LogViewerSink and opens as a tab, not as an
            // overlay dialog.
            TabsControlManager.Instance.Open(new LogViewerDialogViewModel(LogViewerSink).BuildUp());
        }

        private void SendErrorLog()
        {
            ReportBugDialogViewModel reportBugDialog = new ReportBugDialogViewModel().BuildUp();
            // The dialog task is discarded, so the command returns while the dialog is still open.
            _ = Dialog.DialogOverlay.ShowDialog(new TitledDialogViewModel(reportBugDialog));
        }

        private void ShowFeedbackDialog()
        {
            RatingDialogViewModel feedbackDialog = new RatingDialogViewModel();
            _ = Dialog.DialogOverlay.ShowDialog(new TitledDialogViewModel(feedbackDialog));
        }

        private async void ExportDalmelioData()
        {
            CommonOpenFileDialog folderBrowserDialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                Title = Loc.Get("Select_save_folder"),
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };

            // Cancelling the folder picker exports nothing.
            if (folderBrowserDialog.ShowDialog() != CommonFileDialogResult.Ok)
            {
                return;
            }

            try
            {
                string destination = Path.Combine(folderBrowserDialog.FileName, "Dalmelio.db");
                // Overwrites an Dalmelio.db already in the chosen folder. The checkpoint first
                // moves this session's writes from the log into the file that is copied.
                DatabaseProvider.Service.GetDatabase().Checkpoint();
                File.Copy(Core.Base.AppInfoProvider.Instance.UserDatabasePath, destination, true);
                await Dialog.DialogOverlay.ShowDialog(DialogsUtil.Information(Loc.Get("Dalmelio_data_exported_successfully")));

                // The /select switch opens Explorer with the copied file highlighted.
                _ = Process.Start("explorer.exe", $"/select,\"{destination}\"");
            }
            catch (Exception)
            {
                await Dialog.DialogOverlay.ShowDialog(DialogsUtil.Error(Loc.Get("Dalmelio_data_not_exported_successfully")));
            }
        }

        private async void ImportDalmelioData()
        {
            TextMessageDialogViewModel confirm = new TextMessageDialogViewModel(Loc.Get("You_will_be_required_to_update_your_application"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation).BuildUp();
            // The user confirms before the file picker opens; any answer other than Yes ends the
            // import with nothing copied.
            await Dialog.DialogOverlay.ShowDialog(confirm);

            if (confirm.Result != MessageBoxResult.Yes)
            {
                return;
            }

            using OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "Database files (*.db)|*.db",
                Title = Loc.Get("DalmeLio_database_restore_title")
            };

            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            try
            {
                string source = openFileDialog.FileName;

                // The chosen file is not copied over the live database. It is placed next to it
                // with ".update" appended, so "…\Dalmelio.db" becomes "…\Dalmelio.db.update". A
                // second import overwrites the earlier staged copy.
                string destinationFile = Path.Combine(Core.Base.AppInfoProvider.Instance.UserDatabasePath + ".update");

                File.Copy(source, destinationFile, true);

                TextMessageDialogViewModel confirmRestart = new TextMessageDialogViewModel(Loc.Get("Restart_now_to_finish_database_restore_process"), MessageBoxButton.YesNo, MessageBoxImage.Question).BuildUp();
                await Dialog.DialogOverlay.ShowDialog(confirmRestart);

                // If the user says No, the staged file stays in place and the app keeps running on
                // the current database.
                if (confirmRestart.Result == MessageBoxResult.Yes)
                {
                    await Squirrel.UpdateManager.RestartAppWhenExited();
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception)
            {
                await Dialog.DialogOverlay.ShowDialog(DialogsUtil.Error(Loc.Get("Dalmelio_data_not_imported_successfully")));
            }
        }

        private void UpdateNow()
        {
            _updateService.Update();
            // Makes WPF query CanUpdateNow again, so the Update button reflects the service's
            // flags after Update is called.
            CommandManager.InvalidateRequerySuggested();
        }

        private bool CanUpdateNow()
        {
            // True only when a newer version is known, no update is running and none has been
            // applied yet. An empty or null version string disables the command.
            return !string.IsNullOrEmpty(UpdateService.NewUpdateVersion) && !UpdateService.IsUpdateInProgress && !UpdateService.IsNewVersionApplied;
        }

        protected override Task OnLoaded()
        {
            // Each subscription is routed to the UpdateToView overload that takes its notification
            // type.
            TriggerService.Subscribe<AppVersionNotification>(this, UpdateToView);
            TriggerService.Subscribe<ValueNotification>(this, UpdateToView);
            TriggerService.Subscribe<EmptyNotification>(this, UpdateToView);
            // Copies the service's current state, so the page shows it even if no notification
            // arrives while the page is open.
            NewAvailableVersion = UpdateService.NewUpdateVersion;
            IsNewVersionApplied = UpdateService.IsNewVersionApplied;
            return base.OnLoaded();
        }

        private void UpdateToView(EmptyNotification _)
        {
            // Changes to the dialog's hint control are marshalled to the UI thread; the flag is
            // then read again from the service.
            GuiUtils.Invoke(() => { Dialog.HintText.Visibility = Visibility.Collapsed; });
            IsNewVersionApplied = UpdateService.IsNewVersionApplied;
        }

        private void UpdateToView(ValueNotification _)
        {
            // The notification's payload is ignored; the version is read again from the update
            // service on the UI thread.
            GuiUtils.Invoke(() => NewAvailableVersion = UpdateService.NewUpdateVersion);
        }

        private void UpdateToView(AppVersionNotification _)
        {
            // Takes the version from the notification itself and sets it on the calling thread.
            NewAvailableVersion = _.Version;
        }

        protected override Task OnClosing(System.ComponentModel.CancelEventArgs args)
        {
            // Pairs with the subscriptions made in OnLoaded, so the service keeps no handlers for
            // a closed page.
            TriggerService.UnsubscribeFromAll(this);
            return Task.CompletedTask;
        }

        private static string GetShortcutPath(string shortcutName)
        {
            // The per-user Startup folder; shortcuts placed there run at logon.
            string startupPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            return Path.Combine(startupPath, shortcutName);
        }

        private static string GetUpdateStubPath()
        {
            // Combines LocalApplicationData, the app name and the update-stub file name;
            // ConfigureAutoStart uses this path as the shortcut target.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Global.AppName, DalmeLio.Core.Base.AppConstants.UpdateExeShortcutName);
        }

        private static void CleanupStrayUpdateShortcut()
        {
            try
            {
                string shortcutPath = GetShortcutPath("DalmeLio.lnk");

                if (!File.Exists(shortcutPath))
                {
                    return;
                }

                // Creates the COM object by its CLSID and reads the existing shortcut through its
                // CreateShortcut method, without writing it.
                Type shellType = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
                dynamic shell = Activator.CreateInstance(shellType);
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);
                string targetPath = shortcut.TargetPath;

                // Only a shortcut whose target file name matches the update stub's is deleted; an
                // DalmeLio.lnk pointing anywhere else is left alone.
                if (!string.IsNullOrEmpty(targetPath)
                    && string.Equals(Path.GetFileName(targetPath), Path.GetFileName(GetUpdateStubPath()), StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(shortcutPath);
                }
            }
            catch
            {
            }
        }

        #endregion
        #region Class Members

        /// <summary>
        /// Static and set only to true here, so once a language change needs a restart, the flag
        /// stays set for the rest of the process.
        /// </summary>
        private static bool _isRestartNeededForLanguage =false;

        /// <summary>
        /// Shown on the page; set by OnLoaded and by the version notifications.
        /// </summary>
        private string _newAvailableVersion;

        private bool _isNewVersionApplied;

        private Core.Services.ITriggerService _triggerService;

        private IUpdateService _updateService;

        private LogViewerSink _logViewerSink;

        #endregion Class Members


        private async void ConfigureAutoStart(bool enabled)
        {
            try
            {
                // A leftover DalmeLio.lnk pointing at the update stub is removed first, so only
                // BackupKit.lnk launches the app at logon.
                CleanupStrayUpdateShortcut();
                // The only shortcut this method creates or deletes in the Startup folder.
                string shortcutPath = GetShortcutPath("BackupKit.lnk");

                if (enabled)
                {
                    // The shortcut targets the update stub under LocalApplicationData rather than
                    // the running exe, with --minimized so logon starts the app hidden.
                    string exePath = GetUpdateStubPath();
                    Type shellType = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
                    dynamic shell = Activator.CreateInstance(shellType);
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);

                    shortcut.TargetPath = exePath;
                    shortcut.Arguments = "--minimized";
                    shortcut.WorkingDirectory = Path.GetDirectoryName(exePath);
                    // Saving writes the .lnk file and replaces any shortcut of the same name.
                    shortcut.Save();
                }
                else
                {
                    // Disabling with no shortcut present is not an error.
                    if (File.Exists(shortcutPath))
                    {
                        File.Delete(shortcutPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Writes the settings object directly instead of the AutoStart property, because
                // the property setter would call this method again. This undoes the change the
                // setter already stored.
                Settings.AutoStart = !enabled;
                RaisePropertyChanged(() => AutoStart);
                _ = Dialog.DialogOverlay.ShowDialog(DialogsUtil.ErrorV2(ex));
            }
        }

    }
}
