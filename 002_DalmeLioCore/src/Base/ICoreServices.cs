/*
 * Two service contracts: settings fetched by their SettingsBase-derived type, and read-only facts
 * about the installation, its folders and version.
 */
using DalmeLio.Core.Models;

namespace DalmeLio.Core.Base
{
    public interface ISettingsService
    {
        T GetSettings<T>() where T : SettingsBase;
    }

    public interface IAppInfoService
    {
        bool IsFirstLaunch { get; }

        string DataDir { get; }

        string InstallationDir { get; }

        string UserDatabasePath { get; }

        string TempDir { get; }

        string Version { get; }
    }
}
