/*
 * Resolves the app's directories, creates them on demand and caches them, and reports the app
 * version. DataDir picks one of three roots: a development data folder in test mode, a new random
 * temp folder when a first launch is simulated, or the per-user local application data folder
 * otherwise. Reading DataDir also sets IsFirstLaunch, so that flag is only meaningful once DataDir
 * has been read.
 */
using System;
using System.IO;
using System.Reflection;
using DalmeLio.Core;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace DalmeLio.Services.Implementation;

public class AppInfoService : IAppInfoService
{
    private const string UserDatabaseName = "user.db";

    string _dataDir;
    string _tempDir;

    /// <summary>
    /// Instances come only from Create.
    /// </summary>
    private AppInfoService()
    {
    }

    public bool IsFirstLaunch { get; private set; }

    public static AppInfoService Create()
    {
        return new AppInfoService();
    }

    public string DataDir {
        get {
            if (_dataDir != null) {
                return _dataDir;
            }

            string dataDir;

            if (Global.IsTestMode) {
                var currentDir = Directory.GetCurrentDirectory();

                // For example, C:\src\App\bin is cut to C:\src\App\, the two GetDirectoryName
                // calls below then give C:\src, and the data lands in C:\src\DalmeLio.DEV.DATA.
                if (currentDir.EndsWith("bin")) {
                    currentDir = currentDir.Substring(0, currentDir.IndexOf("bin", StringComparison.Ordinal));
                }

                dataDir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(currentDir)), "DalmeLio.DEV.DATA");
            } else if (Global.SimulateFirstLaunch) {
                // Each process gets a new random folder that normally holds no user.db, so
                // IsFirstLaunch comes out true.
                dataDir = Path.Combine(Path.GetTempPath(), "dalmelio-" + CommonHelper.RandomString(10));
            } else {
                dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Global.AppName);
            }

            // Checked before the folder is created, and only on the first read, since the path is
            // cached afterwards.
            IsFirstLaunch = !File.Exists(Path.Combine(dataDir, UserDatabaseName));

            if (!Directory.Exists(dataDir)) {
                Directory.CreateDirectory(dataDir);
            }

            _dataDir = dataDir;

            return dataDir;
        }
    }

    public string InstallationDir {
        get {
            // Always LocalApplicationData\DalmeLio and not cached, unlike DataDir, which uses
            // Global.AppName and test overrides.
            var installDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DalmeLio");

            if (!Directory.Exists(installDir)) {
                Directory.CreateDirectory(installDir);
            }

            return installDir;
        }
    }

    public string UserDatabasePath => Path.Combine(DataDir, UserDatabaseName);

    public string TempDir {
        get {
            if (_tempDir != null) {
                return _tempDir;
            }

            var tempDir = Path.Combine(Path.GetTempPath(), "DalmeLio");

            if (!Directory.Exists(tempDir)) {
                Directory.CreateDirectory(tempDir);
            }

            _tempDir = tempDir;

            return tempDir;
        }
    }

    public string Version {
        get {
            var version = Assembly.GetExecutingAssembly().GetName ().Version;

            var name = $"{version.Major}.{version.Minor}";

            // A zero build number is dropped, so 2.3.0 reads 2.3 while 2.3.1 reads 2.3.1. The
            // revision is never shown.
            if (version.Build != 0) {
                name += $".{version.Build}";
            }

            return name;
        }
    }
}
