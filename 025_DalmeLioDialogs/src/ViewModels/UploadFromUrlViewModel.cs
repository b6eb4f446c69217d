/*
 * Lets the user enter a URL and previews the file it points to before upload. Setting Url checks
 * the text against an http, https or ftp pattern and starts a background request that reads the
 * response headers to work out a file name and size, which become a placeholder File item. The
 * volatile requestedUrl holds the newest lookup; the background work and its continuation compare
 * against it so results for an older URL are dropped. Upload and rename are enabled only once File
 * exists.
 */
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;
using System;
using System.Linq.Expressions;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Convert = System.Convert;
using String = System.String;

namespace DalmeLio.Dialogs.ViewModels
{
    public class UploadFromUrlViewModel : DialogViewModel<Views.UploadFromUrlDialog>
    {
        private readonly BrowserItemViewModel parentFolder;
        private readonly BrowserViewModel? browserVm;
        
        private string? alert;
        private BrowserItemViewModel? file;
        private string? url;
        /// <summary>
        /// Written on the UI side in GetSourceMetaData and read from the background lookup; null
        /// means no lookup is current.
        /// </summary>
        private volatile string? requestedUrl;

        public UploadFromUrlViewModel(BrowserItemViewModel parentFolder, BrowserViewModel browserVm)
        {
            this.parentFolder = parentFolder;
            this.browserVm    = browserVm;
        }

        protected override ICommand EscCommand => CancelCommand;
        protected override ICommand EnterCommand => UploadCommand;
        public ICommand UploadCommand => new DelegateCommand(ExecuteUpload, CanExecuteUpload);
        public ICommand RenameCommand => new DelegateCommand(ExecuteRename, CanExecuteRename);
        public ICommand CancelCommand => new DelegateCommand(ExecuteCancel);
        public override string Title => Loc.Get("Upload_From_URL");
        public override object? Icon => FlatIcon.Get("file-upload");

        public BrowserItemViewModel? File
        {
            get => file;
            private set
            {
                // Only a different instance raises the change, which ExecuteRename relies on when
                // it swaps File out and back.
                if (! ReferenceEquals(value, file))
                {
                    file = value;
                    RaisePropertyChanged(() => File);
                }
            }
        }

        public string? AlertMessage
        {
            get => alert;
            private set
            {
                if (value != alert)
                { 
                    alert  = value;
                    RaisePropertyChanged(()=>AlertMessage);
                }
            }
        }

        public string? Url
        {
            get => url;
            set
            {
                url = value;
                if (string.IsNullOrEmpty(value))
                {
                    File = null;
                }

                // Runs on every set, including empty or unchanged text, so each edit restarts
                // validation and the lookup.
                GetSourceMetaData();
            }
        }

        private void ReadSourceMetaData(string url)
        {
            // Skips the work when a newer URL was entered before this task began.
            if (url != requestedUrl)
            {
                return;
            }

            File = null;

            try
            {
                var request = WebRequest.Create(url);

                // An FTP request refuses the default credentials and logs on anonymously.
                if (request is HttpWebRequest)
                {
                    request.Credentials = CredentialCache.DefaultCredentials;
                }

                // The blocking request is why this method runs through Task.Run.
                using var response = request.GetResponse();

                string? dispositionHeader = response.Headers["Content-Disposition"];
                
                string? fileName = ContentDispositionFileName.Parse(dispositionHeader);

                // Checked again because the user may have typed a different URL during the
                // blocking request.
                if (url != requestedUrl)
                {
                    return;
                }

                if (fileName != null)
                {
                    // Assigns the field directly, bypassing the Url setter, so no new lookup
                    // starts.
                    this.url = url;
                }
                else if( response.ResponseUri != null)
                {
                    
                    // Without a header name, the last segment of the final response path is used:
                    // "/files/report.pdf" gives "report.pdf", while "/dir/" gives an empty string
                    // and no File.
                    string[] urlSplit = response.ResponseUri.LocalPath.Split(Convert.ToChar("/"));
                    fileName = urlSplit[urlSplit.Length - 1];

                    // Stores the final response URI, so after a redirect the target address is
                    // kept.
                    this.url = response.ResponseUri.OriginalString;
                }

                if (!String.IsNullOrEmpty(fileName))
                {
                    File = new BrowserItemViewModel
                    {
                        Model = new DummyFileEntry
                        {
                            Type        = StorageEntryType.File,
                            IsDirectory = false,
                            Name        = fileName,
                            Size        = response.ContentLength,
                        }
                    };
                }
            }
            catch (WebException wex)
            {
                // HTTP failures show the server's status description; other failures fall back to
                // the exception message, and only while this lookup is still current and nothing
                // was found.
                var wr = wex.Response as HttpWebResponse;
                var desc = wr?.StatusDescription;
                if (File == null && url == requestedUrl)
                {
                    AlertMessage = desc ?? wex.Message;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"{nameof(UploadFromUrlViewModel)}.{nameof(ExecuteUpload)}");
                if (File == null && url == requestedUrl)
                {
                    AlertMessage = ex.Message;
                }
            }
        }

        private void ExecuteUpload()
        {
            CloseDialog(true);
        }

        private void GetSourceMetaData()
        {
            var regex = new Regex("^(http|https|ftp)://.*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            AlertMessage = null;
            // Clearing requestedUrl makes any lookup still running ignore its own result.
            requestedUrl = null;
            IsBusy       = false;

            if (Url == String.Empty)
            {
                return;
            }

            string? sUrl = Url;

            if (regex.IsMatch(sUrl))
            {
                if (! sUrl.Contains("://"))
                {
#pragma warning disable CA1862
                    sUrl = "http://" + sUrl;
#pragma warning restore
                }

                // Recorded before the task starts so its checks compare against this exact string.
                requestedUrl = sUrl;
                IsBusy = true;

                // The continuation clears busy only if no newer lookup has begun, so an older
                // lookup finishing late cannot stop the indicator for the current one.
                Task.Run(() => this.ReadSourceMetaData(sUrl)).ContinueWith(t => { if (sUrl == requestedUrl) IsBusy = false; });
            }
            else
            {
                File = null;
                // An address that fails the pattern clears the preview and shows the localized
                // incorrect-URL alert.
                AlertMessage = Loc.Get("incorrect_url");
            }

        }

        private async void ExecuteRename()
        {
            string? currentName = File?.Name;
            
            // The rename dialog starts with the current name, or null when no File exists.
            var dlg = new RenameUrlUploadViewModel(parentFolder, browserVm!, currentName)
                .BuildUp();

            await Dialog.dialogVm.ShowDialog(dlg);

            if (dlg.DialogResult && File != null)
            {
                // Nulling File and restoring the same instance forces two change notifications, so
                // bindings reread the new name.
                File.Name = dlg.Text;
                var current = File;
                File = null;
                File = current;
            }
        }
        
        protected override bool IsFocused() => Dialog.IsKeyboardFocusWithin;
        /// <summary>
        /// Upload only closes the dialog with a true result; this class performs no transfer
        /// itself.
        /// </summary>
        private bool CanExecuteUpload() => File != null;
        private bool CanExecuteRename() => File != null;

        private void ExecuteCancel()
        {
            CloseDialog(false);
        }
    }
}
