// Stand-in for the CefSharp host (Chromium): only the members DalmeLio calls. There is no browser
// engine behind these types; scripts are not run and no page is loaded.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser : IDisposable
    {
        string Address { get; }

        bool IsDisposed { get; }

        IBrowser GetBrowser();
    }

    public interface IBrowser
    {
        IBrowserHost GetHost();
    }

    public interface IBrowserHost
    {
        IRequestContext RequestContext { get; }
    }

    public interface IRequestContext
    {
        ICookieManager GetCookieManager(ICompletionCallback callback);
    }

    public class RequestContextSettings
    {
        public string CachePath { get; set; }
    }

    /// <summary>
    /// A browser profile: its own cookie store, named by the cache path.
    /// </summary>
    public class RequestContext : IRequestContext
    {
        private readonly CookieManager _cookieManager = new CookieManager();

        public RequestContext()
            : this(new RequestContextSettings())
        {
        }

        public RequestContext(RequestContextSettings settings)
        {
            Settings = settings ?? new RequestContextSettings();
        }

        public RequestContextSettings Settings { get; }

        public ICookieManager GetCookieManager(ICompletionCallback callback)
        {
            callback?.OnComplete();
            return _cookieManager;
        }
    }

    public interface ICompletionCallback
    {
        void OnComplete();
    }

    public interface IFrame
    {
        bool IsMain { get; }

        string Url { get; }
    }

    public class PdfPrintSettings
    {
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public object Result { get; set; }
    }

    public static class CefSharpSettings
    {
        public static bool WcfEnabled { get; set; }
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public class JavascriptBindingSettings
    {
        public bool LegacyBindingEnabled { get; set; }
    }

    public interface IJavascriptObjectRepository
    {
        JavascriptBindingSettings Settings { get; }

        void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null);
    }

    /// <summary>
    /// Keeps the objects a page could reach by name; without an engine no page calls them.
    /// </summary>
    public class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            _objects[name] = objectToBind;
        }
    }

    /// <summary>
    /// Handle of the loaded libcef library; never loaded in this stand-in.
    /// </summary>
    public class CefLibraryHandle : IDisposable
    {
        public CefLibraryHandle(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public bool IsInvalid => true;

        public void Dispose()
        {
        }
    }
}
