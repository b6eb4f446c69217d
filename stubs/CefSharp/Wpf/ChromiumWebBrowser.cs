// Stand-in for CefSharp.Wpf's ChromiumWebBrowser (Chromium is not served here): a plain WPF control
// with the members DalmeLio calls. It loads no page and runs no script: setting an address raises
// AddressChanged and the loading events as an empty page would, and scripts answer with a failure.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IWebBrowser
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
            nameof(Address), typeof(string), typeof(ChromiumWebBrowser),
            new PropertyMetadata(null, OnAddressChanged));

        private readonly BrowserHandle _browser;

        public ChromiumWebBrowser()
        {
            _browser = new BrowserHandle(this);
            JavascriptObjectRepository = new JavascriptObjectRepository();
        }

        public ChromiumWebBrowser(string initialAddress)
            : this()
        {
            Address = initialAddress;
        }

        public event DependencyPropertyChangedEventHandler AddressChanged;

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public event EventHandler<LoadErrorEventArgs> LoadError;

        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public bool IsDisposed { get; private set; }

        public bool IsLoading { get; private set; }

        public IDownloadHandler DownloadHandler { get; set; }

        public IRequestContext RequestContext { get; set; }

        public IJavascriptObjectRepository JavascriptObjectRepository { get; }

        public IBrowser GetBrowser()
        {
            return IsDisposed ? null : _browser;
        }

        public void LoadUrl(string url)
        {
            Address = url;
        }

        /// <summary>
        /// ignoreCache is ignored; this only runs Navigate again for the current address.
        /// </summary>
        public void Reload(bool ignoreCache = false)
        {
            Navigate(Address);
        }

        /// <summary>
        /// No engine runs the script, so the answer is a failure with no result.
        /// </summary>
        public Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout = null)
        {
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "No Chromium host." });
        }

        public Task<JavascriptResponse> ExecuteScriptAsync(string script)
        {
            return EvaluateScriptAsync(script);
        }

        /// <summary>
        /// Always false with no file written; CefSharp writes the PDF to path and answers true on
        /// success.
        /// </summary>
        public Task<bool> PrintToPdfAsync(string path, PdfPrintSettings settings)
        {
            return Task.FromResult(false);
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = (ChromiumWebBrowser)d;
            browser.AddressChanged?.Invoke(browser, e);
            browser.Navigate((string)e.NewValue);
        }

        private void Navigate(string url)
        {
            if (IsDisposed || string.IsNullOrEmpty(url))
                return;

            IsLoading = true;
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(_browser, false, false, true));
            // Raised at once on the caller's thread within the Address setter, always with status
            // 200; CefSharp raises load events later on its own UI thread.
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(_browser, new MainFrame(url), 200));
            IsLoading = false;
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(_browser, false, false, false));
        }

        private sealed class MainFrame : IFrame
        {
            public MainFrame(string url)
            {
                Url = url;
            }

            public bool IsMain => true;

            public string Url { get; }
        }

        private sealed class BrowserHandle : IBrowser, IBrowserHost
        {
            private readonly ChromiumWebBrowser _owner;
            /// <summary>
            /// Made per control, so controls without a RequestContext do not share cookies as they
            /// would under CEF's global context.
            /// </summary>
            private readonly RequestContext _globalContext = new RequestContext();

            public BrowserHandle(ChromiumWebBrowser owner)
            {
                _owner = owner;
            }

            public IRequestContext RequestContext => _owner.RequestContext ?? _globalContext;

            public IBrowserHost GetHost()
            {
                return this;
            }
        }
    }
}
