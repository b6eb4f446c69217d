/*
 * Process-wide settings and start-up flags, held as settable static properties. Two async waits
 * let code hold off until CEF or the HTTP server is ready.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Core.Models;

namespace DalmeLio.Core.Base
{
    public static class Global
    {
#region types/fields

public static bool IsMainMode { get; set; }
        public static LaunchVerb LaunchVerb { get; set; }
        public static bool IsTestMode { get; set; }
        public static bool SimulateFirstLaunch { get; set; }
        public static bool IsUnitTesting { get; set; }
        /// <summary>Name of the program's folder under %LOCALAPPDATA% (AppInfoService.DataDir).</summary>
        public static string AppName { get; set; } = "DalmeLio";
        /// <summary>Folder of the storage-provider plug-ins next to the executables (Services/&lt;Name&gt;/&lt;Name&gt;.dll).</summary>
        public const string ProvidersDirName = "Services";

        /// <summary>
        ///  for test mode only
        /// </summary>
        public static Func<Task> EnsureHttpServerAlive { get; set; }

        public static Task<bool> CefInitialization { get; set; }
        public static bool CefInitialized { get; set; }
        public static bool CefNotFound { get; set; }
        public static string CefCacheFolder { get; set; }
        public static bool AllowDebugSettings { get; set; }

        /// <summary>
        /// Defaults to a single en-CA dictionary until start-up code replaces it.
        /// </summary>
        public static IReadOnlyList<string> SpellCheckDictionaries { get; set; } = new[] { "en-CA" };

#endregion

#region public methods

/// <summary>
/// Returns true at once if CEF is already marked initialized. Otherwise it polls every 50 ms until
/// the CefInitialization task is assigned and then returns that task's result. There is no timeout,
/// so the wait never ends if the task is never set.
/// </summary>
public static async Task<Boolean> WaitForCef()
        {
            if (CefInitialized)
                return true;

            while (CefInitialization == null)
                await Task.Delay(50);

            return await CefInitialization;
        }

        /// <summary>
        /// Polls every 50 ms until the delegate is set, then invokes it; each call runs the
        /// delegate again.
        /// </summary>
        public static async Task WaitForServer()
        {
            while (EnsureHttpServerAlive == null)
                await Task.Delay(50);

            await EnsureHttpServerAlive();
        }

#endregion
    }
}
