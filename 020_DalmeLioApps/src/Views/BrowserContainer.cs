using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using CefSharp;
using CefSharp.Wpf;
using DalmeLio.Core.Base;

namespace DalmeLio.Apps.Views
{
    /// <summary>
    /// Holds one Chromium browser. WaitAsync waits until Chromium is started (and the local HTTP
    /// server, when the page comes from it); GetWpfBrowser then creates the browser in this control.
    /// </summary>
    public partial class BrowserContainer : ContentControl
    {
        private ChromiumWebBrowser _browser;

        /// <summary>
        /// The page is served by the program's HTTP server, so the server must be running first.
        /// </summary>
        public bool ServerRequired { get; set; }

        /// <summary>
        /// Gives the browser a profile of its own (cookies, sign-in) under this key; null shares
        /// the default profile.
        /// </summary>
        public string AccountCacheKey { get; set; }

        /// <summary>
        /// False when Chromium is not available, e.g. while the program shuts down.
        /// </summary>
        public async Task<bool> WaitAsync()
        {
            if (!await Global.WaitForCef())
                return false;

            if (ServerRequired)
                await Global.WaitForServer();

            return true;
        }

        public ChromiumWebBrowser GetWpfBrowser()
        {
            if (_browser != null)
                return _browser;

            _browser = new ChromiumWebBrowser();
            if (!string.IsNullOrEmpty(AccountCacheKey))
            {
                var cacheRoot = Global.CefCacheFolder ?? Path.Combine(Path.GetTempPath(), "DalmeLio", "Cef");
                _browser.RequestContext = new RequestContext(new RequestContextSettings
                {
                    CachePath = Path.Combine(cacheRoot, AccountCacheKey)
                });
            }

            Content = _browser;
            return _browser;
        }
    }
}
