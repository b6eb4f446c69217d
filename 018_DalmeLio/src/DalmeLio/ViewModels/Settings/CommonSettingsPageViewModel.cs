/*
 * View model for the common settings page. It exposes toggles backed by a lazily loaded
 * SettingsCommon object, the update status, and commands for error reports, feedback, exporting
 * account data, resetting settings, restarting, and installing or uninstalling the shell
 * extension. SettingsService, TriggerService and UpdateService are assigned from outside through
 * public setters, and they must be set before Settings or OnLoaded is used. OnLoaded subscribes to
 * three update triggers and copies the current update and shell extension state. OnClosing removes
 * every subscription registered for this instance, and the trigger handlers send their UI work
 * through GuiUtils.Invoke.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Extras.Models;
using DalmeLio.Dialogs.Extras.ViewModels;
using DalmeLio.Misc;
using DalmeLio.Models;
using DalmeLio.Services;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using NeatView.ViewModels;
using Squirrel;

namespace DalmeLio.ViewModels.Settings
{
    public partial class CommonSettingsPageViewModel : DialogViewModel<SettingsPageView>
    {
        private SettingsCommon _settings;
        private string _newAvailableVersion;
        private bool _isNewVersionApplied;
        private bool _isShellExtensionInstalled;

        public CommonSettingsPageViewModel()
        {
        }

        public ISettingsService SettingsService { get; set; }
        public ITriggerService TriggerService { get; set; }
        public IUpdateService UpdateService { get; set; }

        public SettingsCommon Settings
        {
            get
            {
                if (_settings != null)
                {
                    return _settings;
                }

                // Loads the settings on first access and caches them, so every later read and
                // every toggle setter works on that same SettingsCommon instance.
                return _settings = SettingsService.GetSettings<SettingsCommon>();
            }
        }

        public override string Title => Strings.g_ApplicationTitle;

        public bool? MinimizeToTray
        {
            // Unlike IsNewVersionApplied and IsShellExtensionInstalled, this setter raises
            // PropertyChanged on every assignment, even when the value has not changed.
            get => Settings.MinimizeToTray;
            set
            {
                Settings.MinimizeToTray = value;
                RaisePropertyChanged(() => MinimizeToTray);
            }
        }

        public bool IsNewVersionApplied
        {
            get => _isNewVersionApplied;
            set
            {
                // The equality guard skips the notification when the value is unchanged. For
                // example, setting false while already false raises nothing.
                if (value == _isNewVersionApplied) return;
                _isNewVersionApplied = value;
                RaisePropertyChanged(nameof(IsNewVersionApplied));
            }
        }

        public bool AutoUpdates
        {
            get { return Settings.AutoUpdates; }
            set
            {
                Settings.AutoUpdates = value;
                RaisePropertyChanged(() => AutoUpdates);
            }
        }

        public string NewAvailableVersion
        {
            get { return _newAvailableVersion; }
            // The setter is private, so only OnLoaded and OnNewUpdateAvailableAction assign this
            // value.
            private set
            {
                _newAvailableVersion = value;
                RaisePropertyChanged(() => NewAvailableVersion);
            }
        }

        /// <summary>
        /// Every read of a command property builds a new DelegateCommand instance instead of
        /// reusing one.
        /// </summary>
        public ICommand SendErrorLogCommand => new DelegateCommand(SendErrorLog);

        private void SendErrorLog()
        {
            ReportAnErrorViewModel errorViewModel = new ReportAnErrorViewModel();
            Dialog.DialogService.ShowDialog(new TitledDialogViewModel(errorViewModel));
        }

        public ICommand InstallShellExtensionCommand => new DelegateCommand(InstallShellExtension);
        public ICommand UninstallShellExtensionCommand => new DelegateCommand(UninstallShellExtension);
        public ICommand ShowFeedbackDialogCommand => new DelegateCommand(ShowFeedbackDialog);
        public ICommand ExportMyAccountsInfoCommand => new DelegateCommand(ExportMyAccountsInfo);
        public ICommand ImportMyAccountsInfoCommand => new DelegateCommand(ImportMyAccountsInfo);

        public bool IsShellExtensionInstalled
        {
            get => _isShellExtensionInstalled;
            set
            {
                if (value == _isShellExtensionInstalled) return;
                _isShellExtensionInstalled = value;
                RaisePropertyChanged(nameof(IsShellExtensionInstalled));
            }
        }

        /// <summary>
        /// Executing calls Update and then InvalidateRequerySuggested, so WPF re-queries CanExecute
        /// right away. The command is enabled only when a non-empty version is reported, no update
        /// is running, and that version is not yet applied. For example, a NewUpdateVersion of null
        /// or "" disables it whatever the other flags are.
        /// </summary>
        public ICommand UpdateNowCommand => new DelegateCommand(
            () => { UpdateService.Update(); CommandManager.InvalidateRequerySuggested(); },
            () => !string.IsNullOrEmpty(UpdateService.NewUpdateVersion) && !UpdateService.IsUpdateInProgress && !UpdateService.IsNewVersionApplied
        );

        public ICommand RestartCommand => new DelegateCommand(Restart);

        private async void Restart()
        {
            // Squirrel's RestartAppWhenExited is awaited first, so the relaunch is arranged before
            // Shutdown ends the process.
            await UpdateManager.RestartAppWhenExited();
            System.Windows.Application.Current.Shutdown();
        }

        public ICommand ResetSettingsCommand => new DelegateCommand(ResetSettings);

        private void ShowFeedbackDialog()
        {
            RatingDialogViewModel viewModel = new RatingDialogViewModel();
            Dialog.DialogService.ShowDialog(new TitledDialogViewModel(viewModel));
        }

        /// <summary>
        /// All failures from the copy or the success dialog are caught here, so none of them escape
        /// this async void method. Cancelling the folder browser does nothing.
        /// </summary>
        private async void ExportMyAccountsInfo()
        {
            try
            {
                using (FolderBrowserDialog folderBrowser = new FolderBrowserDialog())
                {
                    if (folderBrowser.ShowDialog() == DialogResult.OK)
                    {
                        // Copies the user database file into the chosen folder under a fixed file
                        // name. The true argument overwrites any file already there with that
                        // name.
                        File.Copy(AppInfoProvider.Instance.UserDatabasePath, Path.Combine(folderBrowser.SelectedPath, Strings.cs_FileName), true);
                        await Dialog.DialogService.ShowDialog(DialogsUtil.Information(Strings.csInformation_ImportAndExport_SaveSuccess));
                    }
                }
            }
            catch (Exception e)
            {
                await Dialog.DialogService.ShowDialog(DialogsUtil.Error(Strings.csError_FileSaveFailed, MessageBoxButton.OK));
            }
        }

        private async void ImportMyAccountsInfo()
        {
            // No import takes place here; the command only shows an information message with the
            // data directory path appended.
            await Dialog.DialogService.ShowDialog(DialogsUtil.Information($"{Strings.csInformation_ImportAccountInfo}{AppInfoProvider.Instance.DataDir}"));
        }

        private async void ResetSettings()
        {
            try
            {
                // Asks a Yes/No question, and only a Yes answer resets the settings, arranges a
                // restart and closes the main window. If anything throws, the method ends without
                // showing any dialog.
                var dialog = ContainerExtensions.BuildUp(new TextMessageDialogViewModel(Strings.csQuestion_ResetSettings, MessageBoxButton.YesNo, MessageBoxImage.Question));
                await Dialog.DialogService.ShowDialog(dialog);
                if (dialog.Result == MessageBoxResult.Yes)
                {
                    SettingsProvider.Instance.ResetSettings();
                    await UpdateManager.RestartAppWhenExited();
                    // This closes the main window instead of calling Shutdown as Restart does. The
                    // null-conditional skips the close when no main window is set.
                    System.Windows.Application.Current.MainWindow?.Close();
                }
            }
            catch (Exception e)
            {
            }
        }

        private async void InstallShellExtension()
        {
            try
            {
                // If installing throws, IsShellExtensionInstalled keeps its old value and the
                // error dialog is shown instead.
                ShellExtension.InstallExtension();
                await Dialog.DialogService.ShowDialog(DialogsUtil.Information(Strings.csInformation_ShellExtension_Installed));
                // The state is read back from the system after the dialog instead of being assumed
                // true.
                IsShellExtensionInstalled = ShellExtension.IsContextMenuEnabled();
            }
            catch (Exception e)
            {
                await Dialog.DialogService.ShowDialog(DialogsUtil.Error(Strings.csError_ShellExtension_Install_Failed, MessageBoxButton.OK));
            }
        }

        private async void UninstallShellExtension()
        {
            try
            {
                ShellExtension.UninstallExtension();
                await Dialog.DialogService.ShowDialog(DialogsUtil.Information(Strings.csInformation_ShellExtension_Uninstall));
                // The state is re-read from the system rather than assumed false, just as it is
                // after installing.
                IsShellExtensionInstalled = ShellExtension.IsContextMenuEnabled();
            }
            catch (Exception e)
            {
                await Dialog.DialogService.ShowDialog(DialogsUtil.Error(Strings.csError_ShellExtension_Uninstall_Failed, MessageBoxButton.OK));
            }
        }

        protected override Task OnLoaded()
        {
            // Subscriptions use this instance as the subscriber, which lets OnClosing remove them
            // all in one call.
            TriggerService.Subscribe<NewUpdateAvailableTrigger>(this, OnNewUpdateAvailableAction);
            TriggerService.Subscribe<UpdateCompletedTrigger>(this, OnUpdateCompletedAction);
            TriggerService.Subscribe<IsUpdatingChangedTrigger>(this, OnIsUpdatingChangedAction);
            // Copies the state the services already hold, so the page is correct even when no
            // trigger fires while it is open.
            NewAvailableVersion = UpdateService.NewUpdateVersion;
            IsNewVersionApplied = UpdateService.IsNewVersionApplied;
            IsShellExtensionInstalled = ShellExtension.IsContextMenuEnabled();
            return base.OnLoaded();
        }

        private void OnIsUpdatingChangedAction(IsUpdatingChangedTrigger obj)
        {
            // Only hiding the indicator goes to the UI thread. IsNewVersionApplied is updated on
            // whatever thread raised the trigger.
            GuiUtils.Invoke(HideLoadingIndicator);
            IsNewVersionApplied = UpdateService.IsNewVersionApplied;
        }

        private void OnUpdateCompletedAction(UpdateCompletedTrigger obj)
        {
            // The trigger object is captured and passed to the overlay call on the UI thread.
            GuiUtils.Invoke(() => ShowApplyNewVersionOverlay(obj));
        }

        private void OnNewUpdateAvailableAction(NewUpdateAvailableTrigger obj)
        {
            // The version is assigned directly from the trigger, without going through
            // GuiUtils.Invoke.
            NewAvailableVersion = obj.Version;
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            // Removes all three trigger subscriptions so that the services stop calling back into
            // this closed page.
            TriggerService.UnsubscribeFromAll(this);
            return Task.CompletedTask;
        }

        private void HideLoadingIndicator()
        {
            // Collapsed hides the indicator and also removes it from layout, unlike Hidden.
            Dialog.LoadingIndicator.Visibility = Visibility.Collapsed;
        }
    }
}
