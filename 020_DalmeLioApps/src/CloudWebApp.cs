/*
 * Base for web apps that edit cloud documents. It decides the DocEditOpenMode for a document from
 * the storage relationship, a setting, or a user dialog, and caches the choice in
 * ResolvedOpenMode.
 */
using System;
using System.Threading.Tasks;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Core.Base;
using DalmeLio.Core.Dialogs;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using NeatView.Misc;

namespace DalmeLio.Apps
{
    public abstract class CloudWebApp : WebApp
    {
        /// <summary>
        /// The base getter always yields FTPFileLink and the setter discards values, so a
        /// remembered choice only persists in subclasses that override this.
        /// </summary>
        protected virtual DocEditOpenMode OpenModeSetting
        {
            get => DocEditOpenMode.FTPFileLink;
            set { }
        }

        public override string BrowserCacheKey
        {
            get
            {
                if (HostStorage == null)
                    return null;

                // For example, provider name "P" and ID 7 give "P-7"; the key is null when there
                // is no host storage.
                return $"{HostStorage.ProviderName}-{HostStorage.ID}";
            }
        }

        public DocEditOpenMode? ResolvedOpenMode { get; private set; }

        protected async Task<DocEditOpenMode> ResolveOpenMode()
        {
            var result = await GetOpenModeAsync();
            ResolvedOpenMode = result;
            return result;
        }

        /// <summary>
        /// When the host storage differs from the source storage, FTPFileLink is used without
        /// checking settings. A setting other than AutoDetect is used as is, and only AutoDetect
        /// shows the dialog.
        /// </summary>
        private async Task<DocEditOpenMode> GetOpenModeAsync()
        {
            if (HostStorage != SourceStorage)
                return DocEditOpenMode.FTPFileLink;

            var openMode = OpenModeSetting;
            if (openMode != DocEditOpenMode.AutoDetect)
                return openMode;

            var hostStorageName = HostStorageName;
            var accountTitle = HostStorage?.Title;
            var smallLogoResourcePath = HostStorage?.SmallLogoResourcePath;
            var cloudDocOpenModeDialogViewModel = new CloudDocOpenModeDialogViewModel(hostStorageName, accountTitle, smallLogoResourcePath);
            cloudDocOpenModeDialogViewModel.BuildUp();
            
            await ParentDialog.ShowDialog(cloudDocOpenModeDialogViewModel);

            // A dialog closed without a choice cancels the whole open.
            if (cloudDocOpenModeDialogViewModel.Result is null)
                throw new OperationCanceledException("The mode is not set.");

            if (cloudDocOpenModeDialogViewModel.Remember)
                OpenModeSetting = cloudDocOpenModeDialogViewModel.Result.Value;

            return cloudDocOpenModeDialogViewModel.Result.Value;
        }
    }
}
