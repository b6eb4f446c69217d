// Plain stand-in for the Squirrel updater (not served here; it installs, updates and restarts the
// program through its own Update.exe). Only the members DalmeLio calls: no update feed is read, so
// an update check always finds nothing newer than the running version, and shortcut management does
// nothing. Restarting starts the running executable again.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NuGet;

namespace Squirrel
{
    public class ReleaseEntry
    {
        public ReleaseEntry(SemanticVersion version)
        {
            Version = version;
        }

        public SemanticVersion Version { get; }
    }

    public class UpdateInfo
    {
        public UpdateInfo(ReleaseEntry currentlyInstalledVersion, IEnumerable<ReleaseEntry> releasesToApply)
        {
            CurrentlyInstalledVersion = currentlyInstalledVersion;
            ReleasesToApply = releasesToApply.ToList();
            FutureReleaseEntry = ReleasesToApply.Count > 0 ? ReleasesToApply.Last() : currentlyInstalledVersion;
        }

        public ReleaseEntry CurrentlyInstalledVersion { get; }

        public ReleaseEntry FutureReleaseEntry { get; }

        public List<ReleaseEntry> ReleasesToApply { get; }
    }

    public class UpdateManager : IDisposable
    {
        private readonly string _urlOrPath;

        public UpdateManager(string urlOrPath)
        {
            _urlOrPath = urlOrPath;
        }

        /// <summary>
        /// The installed version (the entry assembly's), with no release to apply.
        /// </summary>
        public Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false, Action<int> progress = null)
        {
            progress?.Invoke(100);
            var current = new ReleaseEntry(CurrentVersion());
            return Task.FromResult(new UpdateInfo(current, Array.Empty<ReleaseEntry>()));
        }

        /// <summary>
        /// Nothing to apply: returns the installed release.
        /// </summary>
        public Task<ReleaseEntry> UpdateApp(Action<int> progress = null)
        {
            progress?.Invoke(100);
            return Task.FromResult(new ReleaseEntry(CurrentVersion()));
        }

        public void CreateShortcutForThisExe()
        {
        }

        public void RemoveShortcutForThisExe()
        {
        }

        /// <summary>
        /// Starts the running executable again once this process has exited; the caller then shuts
        /// the current process down.
        /// </summary>
        public static Task RestartAppWhenExited(string exeToStart = null, string arguments = null)
        {
            AppDomain.CurrentDomain.ProcessExit += (_, _) => StartAgain(exeToStart, arguments);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts the running executable again and ends the current process.
        /// </summary>
        public static void RestartApp(string exeToStart = null, string arguments = null)
        {
            StartAgain(exeToStart, arguments);
            Environment.Exit(0);
        }

        public void Dispose()
        {
        }

        private static void StartAgain(string exeToStart, string arguments)
        {
            var exe = exeToStart ?? Environment.ProcessPath;
            if (!string.IsNullOrEmpty(exe))
            {
                Process.Start(new ProcessStartInfo(exe, arguments ?? string.Empty) { UseShellExecute = false });
            }
        }

        private static SemanticVersion CurrentVersion()
        {
            var version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version ?? new Version(0, 0, 0);
            return new SemanticVersion(version.Major, version.Minor, Math.Max(version.Build, 0), string.Empty);
        }
    }
}
