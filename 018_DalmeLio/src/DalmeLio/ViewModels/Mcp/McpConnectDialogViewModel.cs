using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Core.Localization;
using NeatView.ViewModels;
using Views;

namespace DalmeLio.ViewModels.Mcp
{
    /// <summary>
    /// Connect dialog VM: pick a client, preview its config snippet, then copy it, open its
    /// config folder or connect it.
    /// </summary>
    public class McpConnectDialogViewModel : DialogViewModel<McpConnectDialog>
    {
        private IntegrationInfo _selected;
        private string _resultMessage;
        private bool _resultIsError;
        private bool _showManualSteps;

        public McpConnectDialogViewModel()
        {
            // The list is built once per dialog; installation and connection state are re-read on
            // each property get, not cached.
            Clients = new ObservableCollection<IntegrationInfo>(McpClientCatalog.BuildClientList());
            // Falls back to the first entry.
            Selected = Clients.FirstOrDefault(c => c.Key == Names.McpClientIdClaudeDesktop)
                       ?? Clients.FirstOrDefault();
        }

        public override string Title
        {
            get { return Loc.Get(nameof(Names.LocNames.McpConnectTitle)); }
        }

        protected override ICommand EscCommand
        {
            get { return CloseCommand; }
        }

        public ObservableCollection<IntegrationInfo> Clients { get; }

        /// <summary>
        /// Changing the client clears the last connect result and collapses the revealed steps, so
        /// a message never shows against a client it was not produced for.
        /// </summary>
        public IntegrationInfo Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                _resultMessage = null;
                _resultIsError = false;
                _showManualSteps = false;
                // One notification with an empty name refreshes every binding, because nearly
                // every property derives from Selected.
                RaiseAll();
            }
        }

        public string SelectedId
        {
            get { return Selected?.Key; }
            set
            {
                // An unknown id is ignored and the current selection is kept, so Selected only
                // becomes null when the client list is empty.
                var match = Clients.FirstOrDefault(c => c.Key == value);
                if (match != null) Selected = match;
            }
        }

        public bool IsAutomatic  { get { return Selected != null && Selected.Kind == McpClientSetupKind.Automatic; } }
        public bool IsCommand    { get { return Selected != null && Selected.Kind == McpClientSetupKind.Command; } }
        public bool IsManual     { get { return Selected != null && Selected.Kind == McpClientSetupKind.Manual; } }

        // Whether the how-it-works steps are shown inline. Always shown for manual clients (no other
        // instructions to display); hidden by default for automatic clients, with a link to reveal them on demand.
        public bool AreStepsVisible { get { return IsManual || _showManualSteps; } }
        /// <summary>
        /// The reveal link is offered only while the steps are still hidden for an automatic
        /// client; once shown they stay shown until the selection changes.
        /// </summary>
        public bool CanShowManualSteps { get { return IsAutomatic && !_showManualSteps; } }

        public IEnumerable<string> Steps
        {
            get { return Selected != null ? Selected.Steps : new List<string>(); }
        }

        public string Snippet
        {
            get { return Selected?.Snippet; }
        }

        public string Command
        {
            get { return Selected?.Command; }
        }

        public string ConfigPath
        {
            get { return Selected?.ConfigFilePath; }
        }

        public bool HasConfigPath
        {
            get { return !string.IsNullOrEmpty(Selected?.ConfigFilePath); }
        }

        /// <summary>Labels the copyable config path line.</summary>
        public string ConfigPathLabel
        {
            get
            {
                if (!HasConfigPath) return null;
                return Loc.Get(nameof(Names.LocNames.McpConfigPathLabel), Selected.ConfigFilePath);
            }
        }

        /// <summary>
        /// Used below to hide the download link once the client is present.
        /// </summary>
        public bool IsSelectedInstalled { get { return Selected != null && Selected.IsInstalled; } }

        /// <summary>
        /// Quiet inline note shown when the selected client is not installed.
        /// </summary>
        public string NotInstalledHint
        {
            get
            {
                // One client key is excluded from the hint even when it reports as not installed.
                if (Selected == null || Selected.IsInstalled || Selected.Key == StringTable.Lookup(-1905525936)) return null;
                return Loc.Get(nameof(Names.LocNames.McpClientNotInstalledNote), Selected.DisplayName);
            }
        }

        // Whether the selected client has a download page worth linking.
        public bool HasHomeUrl { get { return !string.IsNullOrEmpty(Selected?.Version) && !IsSelectedInstalled; } }

        // "Get <client>" - the discoverability link for a non-installed client.
        public string GetItLabel
        {
            get
            {
                return Selected == null ? null : Loc.Get(nameof(Names.LocNames.McpGetClientLabel), Selected.DisplayName);
            }
        }

        /// <summary>True when the client's config already holds the entry.</summary>
        public bool IsConnected
        {
            // Hits the client's settings file on every read; ConnectButtonLabel and CanDisconnect
            // each read it again.
            get { return IsAutomatic && JsonSettingsEditor.HasEntry(Selected); }
        }

        // Connect button caption: "Reconnect to ..." while connected, otherwise "Connect to ...".
        public string ConnectButtonLabel
        {
            get
            {
                return Selected == null
                    ? null
                    : Loc.Get(IsConnected ? nameof(Names.LocNames.McpClientReconnectButton) : nameof(Names.LocNames.McpClientConnectButton),
                        Selected.DisplayName);
            }
        }

        // Read-only body of the confirm dialog, named after the selected client.
        public string AutoBody
        {
            get { return Selected == null ? null : Loc.Get(nameof(Names.LocNames.McpConnectAutoBody), Selected.DisplayName); }
        }

        /// <summary>
        /// Whether the Disconnect button is offered. Only while connected.
        /// </summary>
        public bool CanDisconnect
        {
            get { return IsAutomatic && IsConnected; }
        }

        public bool IsCommandOnPath
        {
            // Searches every PATH directory on each read; CommandHint can call this twice per
            // refresh.
            get { return IsCommand && ResolveOnPath(Selected.Link) != null; }
        }

        public string CommandHint
        {
            get
            {
                if (!IsCommand) return null;
                if (!IsCommandOnPath)
                {
                    return Loc.Get(nameof(Names.LocNames.McpClientCommandHintNotFound), Selected.Link, Selected.DisplayName);
                }
                return Loc.Get(nameof(Names.LocNames.McpClientCommandHint));
            }
        }

        public string ResultMessage { get { return _resultMessage; } }
        public bool HasResult { get { return !string.IsNullOrEmpty(_resultMessage); } }
        public bool ResultIsError { get { return _resultIsError; } }

        /// <summary>
        /// A new command object is returned on each get; none of these define a can-execute check,
        /// so availability is driven by the visibility properties.
        /// </summary>
        public ICommand ConnectCommand     { get { return new NeatView.Misc.DelegateCommand(OnConnect); } }
        public ICommand DisconnectCommand  { get { return new NeatView.Misc.DelegateCommand(OnDisconnect); } }

        public ICommand CopySnippetCommand { get { return new NeatView.Misc.DelegateCommand(() => Copy(Snippet)); } }
        public ICommand CopyCommandCommand { get { return new NeatView.Misc.DelegateCommand(() => Copy(Command)); } }
        public ICommand OpenFolderCommand  { get { return new NeatView.Misc.DelegateCommand(OnOpenFolder); } }
        public ICommand ShowManualStepsCommand { get { return new NeatView.Misc.DelegateCommand(OnShowManualSteps); } }
        public ICommand OpenHomeUrlCommand { get { return new NeatView.Misc.DelegateCommand(OnOpenHomeUrl); } }

        private void OnConnect()
        {
            if (!IsAutomatic) return;

            McpConfigEditResult result = JsonSettingsEditor.EnableEntry(Selected);
            // The result text is shown for both success and failure; only the error flag tells
            // them apart.
            _resultMessage = result.GetMessage();
            _resultIsError = !result.IsActive();
            // On failure reveal the manual steps - a failed connect is the moment the manual path is most useful.
            if (!result.IsActive()) _showManualSteps = true;
            RaiseAll();
        }

        private void OnDisconnect()
        {
            // Unlike OnConnect there is no kind check here, so the view must keep this reachable
            // only through CanDisconnect.
            McpConfigEditResult result = JsonSettingsEditor.DisableEntry(Selected);
            _resultMessage = result.GetMessage();
            _resultIsError = !result.IsActive();
            RaiseAll();
        }

        /// <summary>
        /// Opens Explorer on the client's config folder and highlights the config file if it exists.
        /// When the file does not exist the folder is created and opened.
        /// </summary>
        private void OnOpenFolder()
        {
            string path = Selected?.ConfigFilePath;
            if (string.IsNullOrEmpty(path)) return;

            try
            {
                if (File.Exists(path))
                {
                    // The /select switch makes Explorer open the parent folder with the file
                    // highlighted; the quotes keep paths with spaces as one argument.
                    Process.Start("explorer.exe", "/select,\"" + path + "\"");
                    return;
                }

                string folder = Path.GetDirectoryName(path);
                if (string.IsNullOrEmpty(folder)) return;
                // Creating the folder lets the user drop a config file there by hand before the
                // client has written one.
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                Process.Start("explorer.exe", "\"" + folder + "\"");
            }
            catch (Exception ex)
            {
                ErrorLogger.WriteErrorLog(StringTable.Lookup(-1905623484), ex);
            }
        }

        private void OnOpenHomeUrl()
        {
            try
            {
                // The value is handed to the shell, which opens a URL in the default browser.
                if (!string.IsNullOrEmpty(Selected?.Version)) Process.Start(new ProcessStartInfo(Selected.Version) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ErrorLogger.WriteErrorLog(StringTable.Lookup(-1905623451), ex);
            }
        }

        private void OnShowManualSteps()
        {
            _showManualSteps = true;
            RaiseAll();
        }

        /// <summary>
        /// Resolves <paramref name="executable"/> on the user's PATH (PATHEXT-aware), returning the
        /// first existing full path or <c>null</c>.
        /// </summary>
        private static string ResolveOnPath(string executable)
        {
            if (string.IsNullOrEmpty(executable)) return null;

            try
            {
                string pathValue = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
                // When PATHEXT is unset a default extension list is used; the bare name without an
                // extension is never tried, so an extensionless file is not found.
                string pathExt = Environment.GetEnvironmentVariable("PATHEXT") ?? ".COM;.EXE;.BAT;.CMD";
                string[] dirs = pathValue.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                string[] exts = pathExt.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string dir in dirs)
                {
                    foreach (string ext in exts)
                    {
                        // Directory order wins over extension order: with PATH "C:\a;C:\b" and
                        // exts ".EXE;.CMD", C:\a\x.CMD is returned before C:\b\x.EXE.
                        string candidate = Path.Combine(dir.Trim(), executable + ext);
                        if (File.Exists(candidate)) return candidate;
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>Puts <paramref name="text"/> on the clipboard.</summary>
        private static void Copy(string text)
        {
            // Null or empty text leaves the clipboard untouched rather than clearing it.
            if (string.IsNullOrEmpty(text)) return;

            try
            {
                Clipboard.SetText(text);
            }
            catch (Exception)
            {
                // The clipboard can be momentarily locked by another app; nothing useful to do about it.
            }
        }

        private void RaiseAll()
        {
            this.RaisePropertyChanged(string.Empty);
        }
    }
}
