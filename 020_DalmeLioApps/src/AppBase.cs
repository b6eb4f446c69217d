/*
 * Serves as the abstract base for apps that open files from a storage account, expose them through
 * the embedded HTTP server and save them back through a dialog. Init resolves the source account,
 * asks the subclass for a host account and picks the work folder. Open stores the files and hands
 * control to OnOpen, while the GET handler serves those files by name under BaseUrl. SaveChanges
 * and the delayed work-folder removal started by OnClose share one semaphore, so they never
 * overlap. CreateFile builds new entries either as empty in-memory files or from a template chosen
 * by extension.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.MvvmLight;
using DalmeLio.Core.Services;
using DalmeLio.Models.Misc;
using DalmeLio.Transfers.Misc;
using DalmeLio.Models.License;
using DalmeLio.Core.Models;
using JetBrains.Annotations;
using RalroRel.HttpServer;
using NeatView.Controls;
using NeatView.ViewModels;
using Serilog;

namespace DalmeLio.Apps
{
    public abstract partial class AppBase: IHttpController
    {
        #region Private fields
        /// <summary>
        /// One slot, so a save and the delayed work-folder removal in OnClose wait for each other
        /// instead of running at the same time.
        /// </summary>
        private readonly SemaphoreSlim _contextSemaphore = new SemaphoreSlim(1, 1);
        private string _localDirectoryPath;
        private ISettingsService _settingsService;
        private ITempStorage _tempStorage;
        private List<FileEntryBase> _files;
        private List<FileEntryBase> _originalFiles;
        private AccountBase _hostStorage;
        private AccountBase _sourceStorage;
        private FileEntryBase _workFolder;
        private FileEntryBase _sourceFolder;
        private bool _calledFromRecentFiles;
        /// <summary>
        /// Assigned once in the constructor and used as the path segment in BaseUrl.
        /// </summary>
        private readonly string _httpRequestHandlerId;
        #endregion
        #region .ctor
        [UsedImplicitly]
        protected AppBase()
        {
            // Prefixing "app" to a random string gives each instance its own path segment under
            // the shared HTTP server, as far as the random strings differ.
            _httpRequestHandlerId = "app" + CommonHelper.RandomString(5);
        }
        #endregion

        #region Properties
        public ISettingsService SettingsService
        {
            get => _settingsService;
            set => _settingsService = value;
        }
        public ITempStorage TempStorage
        {
            get => _tempStorage;
            set => _tempStorage = value;
        }

        /// <summary>
        /// Only Open assigns this, so it stays null until Open is called.
        /// </summary>
        public List<FileEntryBase> Files
        {
            get => _files;
            private set => _files = value;
        }

        public List<FileEntryBase> OriginalFiles
        {
            get => _originalFiles;
            set => _originalFiles = value;
        }

        /// <summary>
        /// Non-null only when exactly one file is open. With zero files, several files, or Files
        /// still null, the result is null.
        /// </summary>
        public FileEntryBase File => Files?.Count == 1 ? Files.SingleOrDefault() : null;

        public virtual bool IsDefault(FileEntryBase dir)
        {
            return false;
        }
        public virtual bool IsPrioritized(FileEntryBase dir)
        {
            return false;
        }
        public virtual bool IsLocalApp => false;
        public virtual bool IsInstantApp => false;
        public virtual LicenseTier MinTier => LicenseTier.PREMIUM;
        public virtual string DefaultFilename => null;
        public virtual bool IsDocumentCreationApp => false;
        public virtual Type HostStorageType => null;
        public virtual bool RequireFullDialog => false;

        /// <summary>
        /// The server root, then "/", then the per-instance handler id.
        /// </summary>
        public string BaseUrl => HttpServer.Url + "/" + HttpRequestHandlerId;
        /// <summary>
        /// Computed on first read and then cached. GetLocalDirectoryPath also writes the field
        /// itself.
        /// </summary>
        protected string LocalDirectoryPath => _localDirectoryPath ?? (_localDirectoryPath = GetLocalDirectoryPath());

        public AccountBase HostStorage => _hostStorage;

        public AccountBase SourceStorage => _sourceStorage;
        public FileEntryBase WorkFolder => _workFolder;

        public FileEntryBase SourceFolder => _sourceFolder;

        public bool CalledFromRecentFiles
        {
            get => _calledFromRecentFiles;
            set => _calledFromRecentFiles = value;
        }
        public string HttpRequestHandlerId => _httpRequestHandlerId;
        public abstract string DisplayName { get; }
        #endregion

        #region Public methods
        public Task LogRequestError(Exception exception)
        {
            Log.Error(exception, "Failed GetFile for {App}", this.GetType().Name);
            return Task.CompletedTask;
        }

        #endregion

        #region Pseudoprivate methods
        /// <summary>
        /// CodeBase is a file URI. UriBuilder takes its path, unescaping turns sequences like %20
        /// back into spaces, and the assembly file's directory is returned.
        /// </summary>
        private string GetLocalDirectoryPath()
        {
            var uriBuilder = new UriBuilder(this.GetType().Assembly.CodeBase);
            var unescapedPathName = Uri.UnescapeDataString(uriBuilder.Path);
            _localDirectoryPath = Path.GetDirectoryName(unescapedPathName);
            return _localDirectoryPath;
        }
        /// <summary>
        /// A null result means the required account is missing, and Init reacts by showing a dialog
        /// and cancelling.
        /// </summary>
        public abstract AccountBase GetHostStorage(AccountBase account);

        public abstract string HostStorageName { get; }
        #endregion

        #region SubDialogOverlays

        private SubDialogOverlay _dialog;
        private SubDialogOverlay _parentDialog;

        public SubDialogOverlay Dialog
        {
            get => _dialog;
            set => _dialog = value;
        }

        public SubDialogOverlay ParentDialog
        {
            get => _parentDialog;
            set => _parentDialog = value;
        }

        #endregion

        #region TempFileHandling

        public virtual string BrowserCacheKey => null;

        /// <summary>
        /// The extension picks the case. NotSupported returns null, EmptyFile builds an empty
        /// in-memory entry on the dynamic file account with FullName "/" + name, and TemplateFile
        /// loads "template.&lt;ext&gt;" from the assembly directory.
        /// </summary>
        private FileEntryBase GetFile([NotNull] string fullName)
        {
            var extension = CommonHelper.GetExtension(fullName);
            var type = GetTemplateFileType(extension);

            if (type == TemplateFileType.NotSupported)
            {
                return null;
            }

            FileEntryBase result = null;

            if (type == TemplateFileType.EmptyFile)
            {
                var api = ApiProvider.GetApi(AccountsProvider.Instance.DynamicFileAccount);
                dynamic fileEntry = api.CreateFileEntry();
                fileEntry.AddFileName = new MemoryStream();
                result = (FileEntryBase)fileEntry;
                result.FullName = "/" + fullName;
            }
            else if (type == TemplateFileType.TemplateFile)
            {
                result = GetTemplateFromLocalFile(extension);
            }

            // Name is the bare name in both cases. The GET handler matches requests against this
            // value.
            result.Name = fullName;

            return result;
        }

        /// <summary>
        /// Throws NotSupportedException for extensions the subclass does not support. The entry
        /// itself is built synchronously and then wrapped in a task.
        /// </summary>
        public virtual Task<FileEntryBase> CreateFile([NotNull] string name)
        {
            var file = GetFile(name);
            if (file is null) throw new NotSupportedException("Cannot create file.");
            return Task.Run(() => file);
        }

        #region HttpRequestHandling

        /// <summary>
        /// Matches open files by Name alone, so entries with the same name from different folders
        /// collide. In that case a warning is logged and the first match is served.
        /// </summary>
        [HttpMethod("GET", "/file/*")]
        public async Task GetFile(HttpRequestArgs args)
        {
            var name = CommonHelper.GetName(args.Request.Path);
            var file = Files?.Where(_ => _.Name == name).ToList() ?? new List<FileEntryBase>();
            // When there is no match, the method only logs and returns without writing anything.
            if (file.Count == 0)
            {
                Log.Warning("Requested file {Path} not available for App {App}", name, this.GetType().Name);
                return;
            }

            if (file.Count > 1)
            {
                Log.Warning("Requested file is not unique. {Count} files {Path} were found for App {App}: {Files}", file.Count, name, this.GetType().Name, string.Join(", ", file.Select(_ => _.FullName)));
            }

            await HttpServerHelper.Write(file[0], args);
        }
        #endregion

        #endregion

        #region Virtual members

        /// <summary>
        /// Do not use this method directly to open document. Use instead: AppsService.OpenDocument(fileEntry)
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "PH_S030:An inconsistent return can be replaced with an equivalent method call", Justification = "Required due to usage of AccountsProvider")]
        public virtual async Task Init(FileEntryBase sourceFolder)
        {
            // Order matters: SourceStorage must be looked up from the folder's AccountId before
            // GetHostStorage receives it.
            _sourceFolder = sourceFolder;
            _sourceStorage = AccountsProvider.Instance.Get(SourceFolder.AccountId);
            var hostStorage = GetHostStorage(SourceStorage);
            if (hostStorage is null)
            {
                // ParentDialog must already be set here. The exception then aborts opening once
                // the user has seen the message.
                await ParentDialog.ShowDialog(ContainerExtensions.BuildUp<NoRequiredAccountDialogViewModel>(new NoRequiredAccountDialogViewModel(HostStorageName), false), true);
                throw new OperationCanceledException("Required account is missing.");
            }
            // A host account of a different type means the app works on copies in a temporary
            // folder from GetTempWorkFolder. The same type means working in place, which leaves
            // WorkFolder equal to SourceFolder so OnClose skips removal.
            if (hostStorage.GetType() != SourceStorage.GetType())
            {
                _hostStorage = hostStorage;
                _workFolder = await GetTempWorkFolder();
            }
            else
            {
                _hostStorage = SourceStorage;
                _workFolder = SourceFolder;
            }
        }

        public virtual FileOpenAppInfo GetAppInfo()
        {
            return new FileOpenAppInfo() { Type = this.GetType().ToString(), Name = GetName() };
        }



        /// <summary>
        /// Loads Assets/app.png from the app's own assembly through a pack URI. Any failure returns
        /// null instead of throwing.
        /// </summary>
        public virtual ImageSource GetImage()
        {
            string appName = this.GetType().Assembly.GetName().Name;
            try
            {
                return new BitmapImage(new Uri($"pack://application:,,,/{appName};component/Assets/app.png"));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public virtual string GetName()
        {
            return this.GetType().Assembly.GetName().Name;
        }

        public Task Open(List<FileEntryBase> files)
        {
            // Files is replaced before OnOpen runs, so overrides see the new list. The single-file
            // overload wraps its file in a one-item list.
            Files = files;
            return OnOpen();
        }

        public Task Open(FileEntryBase file)
        {
            return Open(new List<FileEntryBase>() { file });
        }

        /// <summary>
        /// Returns true by default. Overrides can return false to decline the transfer.
        /// </summary>
        public virtual Task<bool> ShouldTransferFilesToWorkFolder(List<FileEntryBase> files)
        {
            return Task.FromResult(true);
        }

        protected abstract Task OnOpen();

        /// <summary>
        /// The flow is to take the semaphore, run OnSaving, and then show a SaveFileDialogViewModel
        /// on Dialog through the UI dispatcher. The result is the view model's IsSuccess, any
        /// exception yields false, and the semaphore is always released.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "PH_S030:An inconsistent return can be replaced with an equivalent method call", Justification = "<Pending>")]
        public async Task<bool> SaveChanges(int secondsToWaitBeforeSave = 0)
        {
            await _contextSemaphore.WaitAsync();

            try
            {
                await OnSaving();

                var vm = ContainerExtensions.BuildUp<SaveFileDialogViewModel>(new SaveFileDialogViewModel(this, secondsToWaitBeforeSave), false);

                // InvokeAsync returns an operation wrapping the lambda's Task. The first await
                // yields that Task, and the second waits until the dialog finishes.
                await await Application.Current.Dispatcher.InvokeAsync(async () => await Dialog.ShowDialog(vm));

                return vm.IsSuccess;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                _contextSemaphore.Release();
            }
        }

        /// <summary>
        /// When a separate work folder was used, its removal is scheduled 5 seconds later. It waits
        /// on the semaphore so it cannot overlap a save, and its errors are ignored. OnClosed also
        /// runs on the thread pool, and neither task is awaited, so this method returns at once.
        /// </summary>
        protected internal void OnClose()
        {
            if (SourceFolder != WorkFolder)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(5000);
                    await _contextSemaphore.WaitAsync();
                    try
                    {
                        if (WorkFolder != null)
                        {
                            await ApiProvider.GetApi(_hostStorage).Remove(WorkFolder);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        _contextSemaphore.Release();
                    }
                });
            }

            Task.Run(OnClosed);
        }

        protected virtual Task OnClosed()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The base supports no extension, so CreateFile throws unless a subclass overrides this.
        /// </summary>
        protected virtual TemplateFileType GetTemplateFileType([NotNull] string extension)
        {
            return TemplateFileType.NotSupported;
        }

        protected virtual FileEntryBase GetTemplateFromLocalFile([NotNull] string extension)
        {
            // Looks for a file such as template.docx next to the app assembly. The Windows path is
            // converted to Unix style before it is resolved on the local account.
            var fullName = Path.Combine(LocalDirectoryPath, "template." + extension);
            var connectionManager = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.LocalAccount);
            fullName = CommonHelper.ConvertWindowsPathToUnixPath(fullName);
            return connectionManager.GetItemByPath(fullName, false);
        }

        /// <summary>
        /// Returns null by default. A differing host type without an override leaves WorkFolder
        /// null, and OnClose's cleanup then skips removal.
        /// </summary>
        protected virtual Task<FileEntryBase> GetTempWorkFolder()
        {
            return Task.FromResult<FileEntryBase>(null);
        }

        #endregion

        public DialogViewModel Origin { get; set; }
        /// <summary>
        /// Runs inside the semaphore before the save dialog opens. An exception here makes
        /// SaveChanges return false.
        /// </summary>
        protected virtual Task OnSaving()
        {
            return Task.CompletedTask;
        }
    }
}
