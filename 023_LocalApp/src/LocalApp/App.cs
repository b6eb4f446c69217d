/*
 * Represents one local desktop program in the host's open-with list, or one of two special
 * entries: browsing for an executable, or running the file itself. The constructor picks the mode,
 * Init lets the browse entry choose an exe before base initialisation, and OnOpen launches. Files
 * with account id 1000 are opened in place by their ID as a local path; other files are exported
 * to the work folder first. For in-place opens by a program, a five-second timer and the process
 * exit both run SaveTimerCallback, which saves when the file on disk is newer than recorded. A
 * semaphore keeps these runs from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using DalmeLio.Apps;
using DalmeLio.Apps.Settings;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Models.License;
using DalmeLio.Models.Misc;
using DalmeLio.Transfers;
using LocalApp.Models;
using LocalApp.Utils;
using LocalApp.ViewModels;
using NeatView.ViewModels;
using RalroRel.HttpServer;
using File = System.IO.File;

namespace LocalApp
{
    public class App : AppBase
    {
        private readonly AppInfo _appInfo;
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        private Timer _fileChangeCheckerTimer = null;
        private readonly ImageSource _icon;
        private string _exePath;

        public App()
        {

        }

        public App(FileEntryBase file, LocalAppEntrySpecial type)
        {
            this.SpecialType = type;

            // The browse entry gets only a display name here. Its exe path is chosen later in
            // Init.
            if (type == LocalAppEntrySpecial.LookFor)
            {
                DisplayName = @"Local App...";
                return;
            }

            if (type == LocalAppEntrySpecial.Executable)
            {
                // Substring(1) drops the leading dot, so ".exe" gives "EXE as Executable". A null
                // extension gives " as Executable".
                DisplayName = file.Extension?.Substring(1).ToUpper() + @" as Executable";
                IsInstantApp = true;
            }
        }

        public App(AppInfo appInfo)
        {
            _appInfo = appInfo;
            DisplayName = _appInfo.DisplayName;
            _icon = _appInfo.Icon;
            // _exePath is the launch target, kept apart from _appInfo because Init can set it for
            // the browse entry, where _appInfo stays null.
            _exePath = appInfo.ExePath;
        }

        public App(string path) : this(new AppInfo(path))
        {
        }

        public override bool RequireFullDialog => true;

        public LocalAppEntrySpecial? SpecialType { get; set; }

        public override bool IsLocalApp => true;

        public override LicenseTier MinTier => LicenseTier.Free;

        public override bool IsInstantApp { get; }

        public override string DisplayName { get; }
        public override string HostStorageName => "Local Account";
        public override ImageSource GetImage()
        {
            return _icon;
        }

        public override string GetName()
        {
            return _exePath;
        }

        public override async Task<bool> ShouldTransferFilesToWorkFolder(List<FileEntryBase> files)
        {
            // Only the first file's MIME type is checked. Images and video follow the setting: Ask
            // shows a dialog, whose cancel throws, and it transfers unless streaming is chosen;
            // otherwise it transfers only for AlwaysDownload. All other types always transfer.
            if (files.First().MimeType.StartsWith("image/") || files.First().MimeType.StartsWith("video/"))
            {
                var settings = SettingsService.GetSettings<SettingsApps>();
                if (settings.LocalAppMediaOpenPreference == LocalAppMediaOpenPreference.Ask)
                {
                    var dialog = new OpenInStreamSubDialogViewModel();
                    await ParentDialog.ShowDialog(dialog);

                    if (dialog.DialogResult != true)
                    {
                        throw new OperationCanceledException();
                    }

                    return !dialog.IsOpenInStream;
                }

                return settings.LocalAppMediaOpenPreference == LocalAppMediaOpenPreference.AlwaysDownload;
            }

            return true;
        }

        public override AccountBase GetHostStorage(AccountBase srcStorage)
        {
            return AccountsProvider.Instance.LocalAccount;
        }

        protected override TemplateFileType GetTemplateFileType(string extension)
        {
            // The template type comes from the first ShellNew entry with this extension, and is
            // Default when none matches.
            var file = ShellNewContextMenu.Items.FirstOrDefault(x => x.Extension == extension);
            return file?.TemplateFileType ?? TemplateFileType.Default;
        }

        protected override FileEntryBase GetTemplateFromLocalFile(string extension)
        {
            var file = ShellNewContextMenu.Items.FirstOrDefault(x => x.Extension == extension);

            // Only UseLocalFile entries carry a template path, so every other case is rejected.
            if (file == null || file.TemplateFileType != TemplateFileType.UseLocalFile)
                throw new NotSupportedException();
            
            // The Windows template path is turned into a Unix-style path before it is looked up on
            // the host storage.
            string path = file.TemplateFilePath.ConvertWindowsPathToUnixPath();
            var item = ConnectionManagerProvider.GetConnectionManager(HostStorage).GetItemByPath(path, false);
            return item;
        }

        protected override Task<FileEntryBase> GetTempWorkFolder()
        {
            return Task.FromResult(this.TempStorage.GetTempFolder(File?.Size));
        }

        public override async Task Init(FileEntryBase sourceFolder)
        {
            if (this.SpecialType == LocalAppEntrySpecial.LookFor)
            {
                // The file dialog starts in Program Files. Cancelling throws, so base Init is
                // never reached.
                var filePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Filter = "Executable files (*.exe)|*.exe|All files (*.*)|*.*",
                    InitialDirectory = filePath
                };

                if (openFileDialog.ShowDialog() != true)
                {
                    throw new OperationCanceledException();
                }

                _exePath = openFileDialog.FileName;
            }

            await base.Init(sourceFolder);
        }

        protected override async Task OnOpen()
        {
            if (this.Files.First().AccountId == 1000)
            {
                if (SpecialType == LocalAppEntrySpecial.Executable)
                {
                    try
                    {
                        // Executables are run through the shell, and any launch error is
                        // discarded.
                        Process.Start(new ProcessStartInfo(File.ID) { UseShellExecute = true });
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                else
                {
                    // Arguments come from the AppInfo when there is one; otherwise the ID is
                    // quoted, so C:\a b.txt is passed as "C:\a b.txt" and stays a single argument.
                    var process = Process.Start(_exePath,
                        _appInfo?.GetArgumentsString(File.ID) ?? "\"" + File.ID + "\"");

                    if (process != null)
                    {
                        // Exited fires only with EnableRaisingEvents set, and the save timer
                        // starts only after a process was actually returned.
                        process.EnableRaisingEvents = true;
                        process.Exited += POnExited;

                        StartSaverTimer();
                    }
                }
            }
            else
            {
                // This app is registered with HttpServer before the files are exported and
                // transferred to the work folder. The program then opens the transferred copy, not
                // the source.
                HttpServer.AddHandler(this);

                var file = await DalmeLio.Transfers.Transfers.TransferFactory.Start(
                    DynamicFileExporter.ExportFileNames(this.Files, this.BaseUrl), this.WorkFolder);

                if (SpecialType == LocalAppEntrySpecial.Executable)
                    Process.Start(new ProcessStartInfo(file.ID) { UseShellExecute = true });
                else
                    Process.Start(_exePath, "\"" + file.ID + "\"");
            }
        }

        private void POnExited(object sender, EventArgs eventArgs)
        {
            // On exit the app closes, runs one last save check, then disposes the timer. The save
            // check is async void, so disposal does not wait for it.
            OnClose();
            SaveTimerCallback(null);
            _fileChangeCheckerTimer.Dispose();
        }
        

        private async void SaveTimerCallback(object state)
        {
            // Waiting on the single-slot semaphore stops a timer tick and the exit handler from
            // saving at the same time.
            await _semaphore.WaitAsync();

            try
            {
                FileInfo fi = new FileInfo(this.File.ID);
                // A save runs only when the disk write time is later than the recorded
                // modification. For example, a file written 7 seconds after its recorded time is
                // saved, and its properties are updated on the host.
                if (this.File.LastModification < fi.LastWriteTime)
                {
                    await SaveChanges();

                    await ApiProvider.GetApi(this.HostStorage).UpdateItemProperties(this.File);
                }
            }
            catch (Exception)
            {
                // ignored, the next tick checks again
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private void StartSaverTimer()
        {
            // The first check runs after 1 second, then every 5 seconds until disposal.
            _fileChangeCheckerTimer = new Timer(SaveTimerCallback, null, 1000, 5000);
        }

        public override FileOpenAppInfo GetAppInfo()
        {
            var result = base.GetAppInfo();
            // The chosen exe path travels with the returned app info in AdditionalParams.
            result.AdditionalParams = _exePath;

            return result;
        }
    }
}
