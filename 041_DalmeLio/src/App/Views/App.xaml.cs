/*
 * Starts the WPF application and hands control to a command-line verb. The constructor captures
 * the OS culture for localization, switches new threads to invariant formatting, hooks the global
 * error handlers and makes shutdown explicit. OnStartup then registers app info, starts JIT
 * profiling and sets DPI awareness. After that it parses the arguments against every concrete
 * LaunchVerb class found in this assembly and the features assembly, and passes the parsed verb to
 * LaunchDispatcher. Parse errors or startup exceptions shut the process down.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using CommandLine;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using DalmeLio.Features;
using DalmeLio.Services.Implementation;

namespace App.Views
{
    public partial class App2 : System.Windows.Application
    {
        public App2()
        {
            // The OS culture is captured before the defaults below are switched to invariant, so
            // localization can still use the user's language while number and date formatting on
            // new threads stays culture-neutral.
            Loc.CaptureOsCulture();
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
            AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
            // The dispatcher handler marks exceptions as handled, so UI-thread errors are logged
            // without ending the process. The domain handler can only log.
            Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
            // With explicit shutdown the process keeps running until Shutdown is called, whatever
            // windows open or close. This is why every failure path in OnStartup calls
            // Current.Shutdown itself.
            this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

        [DllImport("user32.dll")]
        private static extern bool SetProcessDpiAwarenessContext(IntPtr dpiFlag);

        [DllImport("shcore.dll")]
        private static extern int SetProcessDpiAwareness(int awareness);

        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        /// <summary>
        /// The per-monitor-v2 context handle tried first in SetDpiAwareness.
        /// </summary>
        static readonly IntPtr DpiAwarenessContextPerMonitorAwareV2 = new IntPtr(-4);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            try
            {
                AppInfoProvider.Set(AppInfoService.Create());
                SetupProfileOptimization();
                SetDpiAwareness();

                var parsed = Parser.Default.ParseArguments(e.Args, GetVerbTypes());

                // WithParsed runs the dispatcher only when the parsed verb is assignable to
                // LaunchVerb. Errors, such as an unknown verb or bad options, end the app instead
                // of leaving a windowless process alive.
                if (parsed.WithParsed<LaunchVerb>(LaunchDispatcher.Dispatch).Errors.Any())
                    Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex, "Failed during the startup");
                Current.Shutdown();
            }
        }
        /// <summary>
        /// Tries the newest DPI API first and falls back to older ones when the function or DLL is
        /// absent on the running Windows version. A successful context call returns early. A failed
        /// one, meaning a false return, also falls through to the older calls.
        /// </summary>
        static void SetDpiAwareness()
        {
            try
            {
                if (SetProcessDpiAwarenessContext(DpiAwarenessContextPerMonitorAwareV2))
                    return;
            }
            catch (EntryPointNotFoundException) { }
            catch (DllNotFoundException) { }

            try
            {
                SetProcessDpiAwareness(2);
            }
            catch (EntryPointNotFoundException)
            {
                try
                {
                    SetProcessDPIAware();
                }
                catch (EntryPointNotFoundException) { }
                catch (DllNotFoundException) { }
            }
            catch (DllNotFoundException)
            {
                try
                {
                    SetProcessDPIAware();
                }
                catch (EntryPointNotFoundException) { }
                catch (DllNotFoundException) { }
            }
        }

        /// <summary>
        /// Distinct drops the second entry when the features marker lives in the executing
        /// assembly, so no verb type is listed twice for the parser. Only non-abstract classes are
        /// kept, because the parser must instantiate them.
        /// </summary>
        static Type[] GetVerbTypes()
        {
            return new[]
                {
                    Assembly.GetExecutingAssembly(),
                    typeof(FeaturesAssemblyMarker).Assembly
                }
                .Distinct()
                .SelectMany(x => x.GetTypes())
                .Where(x => typeof(LaunchVerb).IsAssignableFrom(x) && x.IsClass && !x.IsAbstract)
                .ToArray();
        }

        static void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
                ErrorLogger.WriteErrorLog("Unhandled Application Error", ex);
        }

        static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception != null)
                ErrorLogger.WriteErrorLog("Unhandled Dispatcher Error", e.Exception);

            e.Handled = true;
        }

        /// <summary>
        /// Configures the JIT Profile Optimization (background JIT compilation).
        /// This lets the .NET Framework record the methods used at startup, reducing 
        /// UI startup time after the first launch.
        /// </summary>
        void SetupProfileOptimization()
        {
            try
            {
                // Create the profile folder if it doesn't exist
                string profileDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "");
                Directory.CreateDirectory(profileDir);

                // Point the CLR to the LocalAppData directory where it has write access
                System.Runtime.ProfileOptimization.SetProfileRoot(profileDir);

                // Start profiling using a constant filename
                System.Runtime.ProfileOptimization.StartProfile("DalmeLio.startup.profile");
            }
            catch (Exception)
            {
                // Fail silently. If profiling cannot be set (e.g., .NET runtime restrictions), 
                // the application must continue to boot normally.
            }
        }
    }
}
