/*
 * Runs CefSharp initialization on its own background STA thread and publishes that work through
 * Global.CefInitialization, along with an accept-language and a spell-check dictionary list
 * derived from the configured language. Start must be called once before Shutdown, and both share
 * the static thread, the initialization task and the cache-release event. Shutdown waits for
 * initialization, deletes the bypass lock file, sets the release event and then joins the thread
 * within the given timeout.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CefSharp;
using DalmeLio.Core.Base;

public static partial class CefBootstrap
{
    private static Thread? _thread;
    private static System.Windows.Threading.Dispatcher? _dispatcher;
    private static string? _bypassCacheLockFile;
    private static CefLibraryHandle? _libraryHandle;
    private static readonly ManualResetEventSlim _releaseCache = new ManualResetEventSlim(false);
    /// <summary>
    /// Start publishes this task before the already-started check, so a repeated call still hands
    /// out the same task before it throws.
    /// </summary>
    private static readonly TaskCompletionSource<bool> _initializedTcs = new TaskCompletionSource<bool>();
    private static volatile bool _shutdownComplete = false;

    public static CefLibraryHandle? GetLibraryHandle()
    {
        return _libraryHandle;
    }

    private static void SetLibraryHandle(CefLibraryHandle? handle)
    {
        _libraryHandle = handle;
    }

    /// <summary>
    /// Initialize CefSharp on a dedicated STA thread.
    /// </summary>
    public static void Start(string? cefLanguage)
    {
        Global.CefInitialization = _initializedTcs.Task;

        if (_thread != null)
        {
            throw new InvalidOperationException("CEF already started.");
        }

        var lang = ResolveAcceptLanguage(cefLanguage);
        Global.SpellCheckDictionaries = ResolveSpellCheckDictionaries(cefLanguage);

        _thread = new Thread(() => RunCefThread(lang));

        _thread.SetApartmentState(ApartmentState.STA);
        // The thread is a background thread, so it cannot keep the process alive if Shutdown never
        // joins it.
        _thread.IsBackground = true;
        _thread.Start();
    }

    private static string ResolveAcceptLanguage(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return "cs";
        var trimmed = raw.Trim();
        // For example, "cs-CZ" or "auto" yields "cs", while "de" yields "de,en" with English as
        // the fallback.
        if (trimmed.Equals("auto", StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith("cs-", StringComparison.OrdinalIgnoreCase)) return "cs";
        return trimmed + ",en";
    }

    private static System.Collections.Generic.IReadOnlyList<string> ResolveSpellCheckDictionaries(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return new[] { "en" };
        var trimmed = raw.Trim().ToLowerInvariant();

        if (trimmed == "auto") return new[] { "en" };
        if (trimmed == "cs" || trimmed == "cs-cz") return new[] { "cs", "en" };
        if (trimmed == "cs-" || trimmed == "en" || trimmed == "en-") return new[] { "en" };

        // Unmatched input keeps its original casing, so " de-DE " becomes ["de-DE", "en"].
        return new[] { raw.Trim(), "en" };
    }

    public static bool Shutdown(TimeSpan timeout)
    {
        if (_shutdownComplete || _thread == null)
            return true;

        // Wait for CEF to finish initializing before shutting down
        if (!_initializedTcs.Task.IsCompleted)
        {
            try
            {
                // A timeout returns false while the thread is still running. An exception from the
                // wait falls through, and shutdown carries on.
                if (!_initializedTcs.Task.Wait(timeout))
                    return false; // CEF didn't finish in time
            }
            catch (Exception)
            {
                // Timeout or other error
            }
        }

        if (File.Exists(_bypassCacheLockFile))
        {
            File.Delete(_bypassCacheLockFile);
        }

        _releaseCache?.Set();

        var result = _thread.Join(timeout);
        // The fields are cleared only when the join succeeds, so a timed-out Shutdown can be
        // called again.
        if (result)
        {
            _thread = null;
            _dispatcher = null;
        }

        return result;
    }
}
