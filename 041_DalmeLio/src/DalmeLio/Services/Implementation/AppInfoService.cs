/*
 * Works out the app's directories and version. DataDir and TempDir are computed once, created if
 * missing, and cached, while InstallationDir is recomputed on every read. Reading DataDir is also
 * what sets IsFirstLaunch, so that flag stays false until DataDir has been read.
 */
using System;
using System.IO;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace DalmeLio.Services.Implementation
{
    public class AppInfoService : IAppInfoService
    {
        private string _dataDir;
        private string _tempDir;

        /// <summary>
        /// The constructor is private, so instances come only from Create.
        /// </summary>
        private AppInfoService() {}

        public bool IsFirstLaunch { get; private set; }

        public static AppInfoService Create()
        {
            return new AppInfoService();
        }

        public string DataDir
        {
            get
            {
                if (_dataDir != null)
                    return _dataDir;

                string dir;

                if (Global.IsTestMode)
                {
                    var currentDir = Directory.GetCurrentDirectory();
                    // Example: a working directory of C:\src\Repo\src\App\bin\x64\Debug is cut to
                    // C:\src\Repo\src\App. Going up two levels then gives
                    // C:\src\Repo\DalmeLioUserData_Test.
                    if (currentDir.EndsWith(@"\bin\x64\Debug"))
                        currentDir = currentDir.Substring(0, currentDir.IndexOf(@"\bin\x64\Debug", StringComparison.Ordinal));

                    dir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(currentDir)), "DalmeLioUserData_Test");
                }
                else if (Global.SimulateFirstLaunch)
                {
                    // A fresh random folder per run means the directory never exists yet, so
                    // IsFirstLaunch always turns true.
                    dir = Path.Combine(Path.GetTempPath(), "ft_" + CommonHelper.RandomString(10));
                }
                else
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"DalmeLio\UserData");
                }

                // Creating the data folder is what marks this run as the first launch.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                    IsFirstLaunch = true;
                }

                return _dataDir = dir;
            }
        }

        public string InstallationDir
        {
            get
            {
                // Not cached: each read checks for the folder and creates it if needed.
                var installationDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DalmeLio");
                if (!Directory.Exists(installationDir))
                    Directory.CreateDirectory(installationDir);

                return installationDir;
            }
        }
        public string UserDatabasePath => Path.Combine(DataDir, "DalmeLio.db3"); 

        public string TempDir
        {
            get
            {
                if (_tempDir != null)
                    return _tempDir;

                var tempDir = Path.Combine(Path.GetTempPath(), "DalmeLio");

                if (!Directory.Exists(tempDir))
                    Directory.CreateDirectory(tempDir);

                return _tempDir = tempDir;
            }
        }

        public string Version
        {
            get
            {
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                var result = string.Format("{0}.{1}", version.Major, version.Minor);

                if (version.Build != 0)
                    result += string.Format(".{0}", version.Build);

                return result;
            }
        }
    }
}
