using System;
using System.IO;
using System.Windows.Threading;
using CefSharp;
using DalmeLio.Core.Base;

public static partial class CefBootstrap
{
    /// <summary>
    /// The body of the CEF thread: loads the Chromium library from the program's folder (libcef.dll;
    /// with the CefSharp stand-in it is never found, so Global.CefNotFound is set and the browser
    /// views show without it), publishes the result, then runs this thread's dispatcher until
    /// Shutdown releases it.
    /// </summary>
    private static void RunCefThread(string acceptLanguage)
    {
        _dispatcher = Dispatcher.CurrentDispatcher;
        bool initialized = false;

        try
        {
            Global.CefCacheFolder ??= Path.Combine(AppInfoProvider.Instance.DataDir, "cef-cache");
            Directory.CreateDirectory(Global.CefCacheFolder);

            // While this lock file exists the cache folder belongs to this process; Shutdown
            // deletes it.
            _bypassCacheLockFile = Path.Combine(Global.CefCacheFolder, "lockfile");
            File.WriteAllText(_bypassCacheLockFile, acceptLanguage ?? string.Empty);

            var handle = new CefLibraryHandle(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libcef.dll"));
            SetLibraryHandle(handle);
            initialized = !handle.IsInvalid;
        }
        catch (Exception ex)
        {
            ErrorLogger.WriteErrorLog("CEF initialization failed", ex);
        }

        Global.CefNotFound = !initialized;
        Global.CefInitialized = initialized;
        _initializedTcs.TrySetResult(initialized);

        // Shutdown sets the release event; the dispatcher loop then ends and the thread returns.
        ShutDownWhenReleased();
        Dispatcher.Run();

        _libraryHandle?.Dispose();
        _shutdownComplete = true;
    }

    private static void ShutDownWhenReleased()
    {
        var dispatcher = _dispatcher;
        System.Threading.ThreadPool.RegisterWaitForSingleObject(_releaseCache.WaitHandle,
            (state, timedOut) => dispatcher?.BeginInvokeShutdown(DispatcherPriority.Normal), null, -1, true);
    }
}
