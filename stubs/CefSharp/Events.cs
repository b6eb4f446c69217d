// Stand-in for the CefSharp host (Chromium): event arguments and download types DalmeLio uses.
using System;

namespace CefSharp
{
    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(IBrowser browser, bool canGoBack, bool canGoForward, bool isLoading)
        {
            Browser = browser;
            CanGoBack = canGoBack;
            CanGoForward = canGoForward;
            IsLoading = isLoading;
        }

        public IBrowser Browser { get; }

        public bool CanGoBack { get; }

        public bool CanGoForward { get; }

        public bool IsLoading { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IBrowser browser, IFrame frame, int httpStatusCode)
        {
            Browser = browser;
            Frame = frame;
            Url = frame?.Url;
            HttpStatusCode = httpStatusCode;
        }

        public IBrowser Browser { get; }

        public IFrame Frame { get; }

        public string Url { get; }

        public int HttpStatusCode { get; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(IBrowser browser, IFrame frame, int errorCode, string errorText, string failedUrl)
        {
            Browser = browser;
            Frame = frame;
            ErrorCode = errorCode;
            ErrorText = errorText;
            FailedUrl = failedUrl;
        }

        public IBrowser Browser { get; }

        public IFrame Frame { get; }

        public int ErrorCode { get; }

        public string ErrorText { get; }

        public string FailedUrl { get; }
    }

    /// <summary>
    /// Unlike CefSharp's class, these arguments carry no Level (log severity), and the constructor
    /// takes none.
    /// </summary>
    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(IBrowser browser, string message, string source, int line)
        {
            Browser = browser;
            Message = message;
            Source = source;
            Line = line;
        }

        public IBrowser Browser { get; }

        public string Message { get; }

        public string Source { get; }

        public int Line { get; }
    }

    /// <summary>
    /// Holds only these eight members; CefSharp's DownloadItem also reports fields such as
    /// IsInProgress, PercentComplete, MimeType and the start and end times, which are absent here.
    /// </summary>
    public class DownloadItem
    {
        public int Id { get; set; }

        public string Url { get; set; }

        public string SuggestedFileName { get; set; }

        public string FullPath { get; set; }

        public bool IsComplete { get; set; }

        public bool IsCancelled { get; set; }

        public long ReceivedBytes { get; set; }

        public long TotalBytes { get; set; }
    }

    public interface IBeforeDownloadCallback : IDisposable
    {
        bool IsDisposed { get; }

        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadItemCallback : IDisposable
    {
        bool IsDisposed { get; }

        void Cancel();

        void Pause();

        void Resume();
    }

    public interface IDownloadHandler
    {
        bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod);

        bool OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);

        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }
}
