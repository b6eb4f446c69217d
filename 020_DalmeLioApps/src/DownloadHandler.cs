using CefSharp;
using System.Diagnostics;
using System;

namespace DalmeLio.Apps
{
    public class DownloadHandler : IDownloadHandler
    {
        public event EventHandler<DownloadItem> OnBeforeDownloadFired;

        public event EventHandler<DownloadItem> OnDownloadUpdatedFired;

        /// <summary>
        /// Invoked for every request, determine whether this request should be downloaded.
        /// </summary>
        /// <param name="chromiumWebBrowser">ChromiumWebBrowser control</param>
        /// <param name="browser">browser</param>        
        /// <param name="url">downloadUrl</param>
        /// <param name="requestMethod">requestMethod</param>
        /// <returns>true proceed with downloading the file, false cancel it</returns>
        public bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod)
        {
            // Every request is allowed to download; filtering belongs in this method if needed.
            return true;
        }

        /// <summary>
        /// Start the file download
        /// </summary>
        /// <param name="chromiumWebBrowser">ChromiumWebBrowser control</param>
        /// <param name="browser">browser</param>
        /// <param name="downloadItem">DownloadItem object</param>
        /// <param name="callback">callback object used to Continue or Cancel the download</param>
        /// <returns>true to proceed using the user dialog to chooce where to save or false to cancel</returns>
        public bool OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            // Subscribers are notified before the save dialog appears.
            OnBeforeDownloadFired?.Invoke(this, downloadItem);
            if(!callback.IsDisposed)
            {
                // The callback is disposed right after Continue, so it cannot be used again for
                // this item.
                using (callback)
                {
                    // The suggested name only pre-fills the dialog; showDialog makes the user pick
                    // the final location.
                    callback.Continue(downloadItem.SuggestedFileName, showDialog: true);
                }
            }
            // Returning true marks the download as handled here.
            return true;
        }

        /// <summary>
        /// Called when a download's status or progress information has been updated. This may be called multiple
        /// times before and after by OnBeforeDownload. Execution can be
        /// asynchronous.
        /// </summary>
        /// <param name="chromiumWebBrowser">ChromiumWebBrowser control</param>
        /// <param name="browser">browser</param>
        /// <param name="downloadItem">DownloadItem object</param>
        /// <param name="callback">callback object used to Pause, Resume or Cancel the download </param>
        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            OnDownloadUpdatedFired?.Invoke(this, downloadItem);
            // This handler may fire many times; explorer opens only once the item reports
            // complete.
            if (downloadItem.IsComplete)
            {
                // Determine if a directory was selected
                if (!string.IsNullOrEmpty(downloadItem.FullPath))
                {
                    // The path is quoted so names with spaces or commas reach /select intact.
                    Process.Start("explorer.exe", $"/select, \"{downloadItem.FullPath}\"");
                }
            }
        }
    }
}
