// Stand-in for the CefSharp host (Chromium): start-up and shut-down of the engine. There is no
// engine here, so Initialize reports failure and IsInitialized stays false.
using System.Collections.Generic;

namespace CefSharp
{
    public abstract class CefSettingsBase
    {
        public string CachePath { get; set; }

        public string RootCachePath { get; set; }

        public string Locale { get; set; }

        public string AcceptLanguageList { get; set; }

        public string BrowserSubprocessPath { get; set; }

        public string LogFile { get; set; }

        public bool PersistSessionCookies { get; set; }

        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsShutdown { get; private set; }

        /// <summary>
        /// No Chromium engine is present, so the engine never starts.
        /// </summary>
        public static bool Initialize(CefSettingsBase settings)
        {
            IsInitialized = false;
            return false;
        }

        public static void Shutdown()
        {
            IsShutdown = true;
        }
    }
}
