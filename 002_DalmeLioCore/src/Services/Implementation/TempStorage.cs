/*
 * Hands out fresh, randomly named working folders under the configured or system temp location and
 * clears them later. GetTempPath picks the base folder from the transfer settings and creates a
 * subfolder in it. GetTempFolder turns that path into a file entry of the local account, and
 * Cleanup deletes everything directly under the system temp folder.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using System;
using System.IO;

namespace DalmeLio.Core.Services.Implementation
{
    public class TempStorage : ITempStorage
    {
        private readonly ISettingsService _settingsService;

        public TempStorage(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// A custom TempFolderPath is used only if it exists and has room for size bytes, with null
        /// counted as 0. A missing folder, too little space or any exception there falls back to
        /// the system temp folder.
        /// </summary>
        public string GetTempPath(long? size)
        {
            var settings = _settingsService.GetSettings<SettingsTransfers>();

            string tempFolder = null;

            if (settings.TempFolderType == TempFolderType.System)
            {
                tempFolder = FileSystemUtils.GetBestTempFolder();
            }
            else
            {
                try
                {
                    if (Directory.Exists(settings.TempFolderPath) && FileSystemUtils.HasEnoughFreeSpace(settings.TempFolderPath, size ?? 0))
                        tempFolder = settings.TempFolderPath;
                }
                catch (Exception)
                {
                    // fallback below
                }
            }
            if (tempFolder == null)
            {
                tempFolder = FileSystemUtils.GetBestTempFolder();
            }

            // Reached only when even the fallback yields nothing usable.
            if (string.IsNullOrEmpty(tempFolder))
                throw new InvalidOperationException("Temp folder is not configured");


            // Each call creates a new subfolder with a five-character random name, so callers
            // normally get a folder of their own.
            string path = Path.Combine(tempFolder, CommonHelper.RandomString(5));

            Directory.CreateDirectory(path);

            return path;
        }

        public FileEntryBase GetTempFolder(long? size)
        {
            var tempPath = CommonHelper.ConvertWindowsPathToUnixPath(GetTempPath(size));

            return ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.LocalAccount).GetItemByPath(tempPath, true);
        }

        /// <summary>
        /// Only the system temp folder is cleared, not a custom TempFolderPath. Each entry that
        /// cannot be deleted is skipped, and any other failure is swallowed.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                var tempPath = FileSystemUtils.GetBestTempFolder();
                if (string.IsNullOrEmpty(tempPath) || !Directory.Exists(tempPath))
                    return;

                var tempDirs = Directory.GetDirectories(tempPath);
                foreach (var d in tempDirs)
                {
                    CommonHelper.IgnoreExceptions(() =>
                    {
                        Directory.Delete(d, true);
                    });
                }

                // Also cleanup loose files directly in temp path
                var tempFiles = Directory.GetFiles(tempPath);
                foreach (var f in tempFiles)
                {
                    CommonHelper.IgnoreExceptions(() =>
                    {
                        File.Delete(f);
                    });
                }
            }
            catch
            {
                // ignored
            }
        }

    }
}
