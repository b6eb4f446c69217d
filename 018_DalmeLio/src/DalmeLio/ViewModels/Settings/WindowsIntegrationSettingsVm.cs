/*
 * Backs the Windows integration page over a SettingsCommon object. Three toggles store their new
 * value and then apply it to the system: Open-with registration, link-protocol registration and
 * putting the command-line tool on PATH. Each toggle returns early when the value is unchanged,
 * and catches failures so the stored setting keeps the new value. The shell-extension part tracks
 * two things: whether the extension is installed, and whether a registry entry means removal needs
 * a restart. Both are recomputed on load and after each install or uninstall, with
 * PathScanner.RunningAsAdministrator choosing the elevated or non-elevated path.
 */
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Misc;
using DalmeLio.Models;
using NeatView.Controls;
using NeatView.ViewModels;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using NeatView.Misc;
using DalmeLio.Dialogs.ViewModels;
using Views;

namespace DalmeLio.ViewModels.Settings {
    public class WindowsIntegrationSettingsVm : SettingsPageDialogViewModel<WindowsIntegrationSettingsView, SettingsCommon> {
        private bool _shellExtensionInstalled;
        private bool _needsRestart;

        public WindowsIntegrationSettingsVm() { }

        public override string Title => Loc.Get("Window.DialogSettings.Integration.Title");

        public override object Icon => FlatIcon.Get("ic.integration");

        public bool Is64BitSystem => Environment.Is64BitOperatingSystem;

        public bool ShowInOpenWith {
            get => Settings.ShowInOpenWith;
            set {
                // Returning when nothing changed keeps a repeated set from touching the
                // registration again. A failed registration is only logged.
                if (Settings.ShowInOpenWith == value) {
                    return;
                }
                Settings.ShowInOpenWith = value;
                RaisePropertyChanged(() => ShowInOpenWith);
                try {
                    ShellAssociations.SetRegistered(value);
                }
                catch (Exception ex) {
                    ErrorLogger.WriteErrorLog("Failed to update 'Open with' registration", ex);
                }
            }
        }

        public bool OpenServerLinks {
            get => Settings.OpenServerLinks;
            set {
                if (Settings.OpenServerLinks == value) {
                    return;
                }
                Settings.OpenServerLinks = value;
                RaisePropertyChanged(() => OpenServerLinks);
                try {
                    ShellAssociations.SetProtocolRegistered(value);
                }
                catch (Exception ex) {
                    ErrorLogger.WriteErrorLog("Failed to update 'Open with' registration", ex);
                }
            }
        }

        public bool AddCliToPath {
            get => Settings.AddCliToPath;
            set {
                if (Settings.AddCliToPath == value) {
                    return;
                }
                Settings.AddCliToPath = value;
                RaisePropertyChanged(() => AddCliToPath);
                // Any exception from updating PATH is caught and discarded without logging.
                try {
                    CliPathRegistrar.UpdatePath(value);
                }
                catch (Exception) { }
            }
        }

        public bool IsShellExtensionInstalled {
            get => _shellExtensionInstalled;
            set {
                if (value == _shellExtensionInstalled) {
                    return;
                }

                _shellExtensionInstalled = value;
                RaisePropertyChanged(nameof(IsShellExtensionInstalled));
            }
        }

        public bool InstallShellExtensionNeedsAdmin => !PathScanner.RunningAsAdministrator();
        /// <summary>
        /// True when the process is not elevated or when the registry entry is present. For
        /// example, an elevated process with _needsRestart set still reports true.
        /// </summary>
        public bool UninstallShellExtensionNeedsAdmin => !PathScanner.RunningAsAdministrator() || _needsRestart;

        public ICommand InstallShellExtensionCommand => new DelegateCommand(InstallShellExtension);

        public ICommand UninstallShellExtensionCommand => new DelegateCommand(UninstallShellExtension);

        public ICommand OpenDefaultAppsCommand => new DelegateCommand(OpenDefaultApps);

        /// <summary>
        /// Runs before the page is used, so the installed flag and the dependent admin hint match
        /// the system.
        /// </summary>
        protected override Task OnLoaded() {
            RefreshShellExtensionInstalledState();
            return base.OnLoaded();
        }

        private void OpenDefaultApps() {
            try {
                // A URI is not an executable, so UseShellExecute must be true for the shell to
                // open the Settings app. Failures are logged rather than thrown.
                Process.Start(new ProcessStartInfo("ms-settings:defaultapps") { UseShellExecute = true });
            }
            catch (Exception ex) {
                ErrorLogger.WriteErrorLog("Failed to open default apps settings", ex);
            }
        }

        private void RefreshShellExtensionInstalledState() {
            // An elevated process asks PathScanner directly; otherwise the registry entry is used
            // as the installed flag. UninstallShellExtensionNeedsAdmin reads _needsRestart, which
            // has no notifying setter, so it is raised here.
            _needsRestart = UpdateHelper.IsRegisteredInRegistry();
            IsShellExtensionInstalled = PathScanner.RunningAsAdministrator() ? PathScanner.IsInstalled() : _needsRestart;

            RaisePropertyChanged(() => UninstallShellExtensionNeedsAdmin);
        }

        /// <summary>
        /// Elevated installs run PathScanner.Install on a worker thread; otherwise
        /// UpdateHelper.ApplyUpdate is called directly. An exception shows an error dialog, and the
        /// refresh after the try runs on success and on failure.
        /// </summary>
        private async void InstallShellExtension() {
            try {
                if (PathScanner.RunningAsAdministrator()) {
                    await Task.Run(PathScanner.Install);
                }
                else {
                    UpdateHelper.ApplyUpdate();
                }

                await Dialog.Overlay.ShowDialog(DialogsUtil.Information(Loc.Get("Settings.ApplicationSettings.ShellExtensionInstalled")));
            }
            catch (Exception ex) {
                ErrorLogger.WriteErrorLog("Failed to install the Windows shell extension", ex);
                await Dialog.Overlay.ShowDialog(DialogsUtil.Error(Loc.Get("Settings.ApplicationSettings.ShellExtensionInstalled.Error"), "Message", "Title"));
            }

            RefreshShellExtensionInstalledState();
        }

        private async void UninstallShellExtension() {
            try {
                // With the registry entry present, the user must confirm first. Any answer other
                // than Yes returns before the refresh.
                if (_needsRestart) {
                    var confirm = new TextMessageDialogViewModel(Loc.Get("Settings.ApplicationSettings.ShellExtensionUninstall.Confirm"), MessageBoxButton.YesNo, MessageBoxImage.Question).BuildUp();
                    await Dialog.Overlay.ShowDialog(confirm);
                    if (confirm.Result != MessageBoxResult.Yes) {
                        return;
                    }
                }
                // Cases: elevated without the entry only uninstalls. Not elevated with the entry
                // only calls ResetAndRestart. Elevated with the entry does both. Not elevated
                // without the entry does neither and still shows the success message.
                if (PathScanner.RunningAsAdministrator()) {
                    await Task.Run(PathScanner.Uninstall);
                }

                if (_needsRestart) {
                    UpdateHelper.ResetAndRestart();
                }

                await Dialog.Overlay.ShowDialog(DialogsUtil.Information(Loc.Get("Settings.ApplicationSettings.ShellExtensionUninstalled")));
            }
            catch (Exception ex) {
                ErrorLogger.WriteErrorLog("Failed to uninstall the Windows shell extension", ex);
                await Dialog.Overlay.ShowDialog(DialogsUtil.Error(Loc.Get("Settings.ApplicationSettings.ShellExtensionUninstalled.Error"), "Message", "Title"));
            }

            RefreshShellExtensionInstalledState();
        }
    }
}
