using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DalmeLio.Core.Misc
{
    public static class FileSystemUtils
    {
        /// <summary>
        /// Total size, in bytes, of the given files and folders (recursive for
        /// folders). Missing or inaccessible entries are skipped.
        /// </summary>
        public static long CalculateTotalSize(List<string> paths)
        {
            if (paths == null || paths.Count == 0)
            {
                return 0;
            }

            long total = 0;
            foreach (string path in paths)
            {
                // Paths that are neither a file nor a folder add nothing.
                if (File.Exists(path))
                {
                    total += GetFileSizeSafe(path);
                }
                else if (Directory.Exists(path))
                {
                    total += CalculateDirectorySize(path);
                }
            }

            return total;
        }

        /// <summary>
        /// Returns 0 when the file has gone or cannot be read, so one bad entry does not stop the
        /// total.
        /// </summary>
        private static long GetFileSizeSafe(string filePath)
        {
            try
            {
                var fileInfo = new FileInfo(filePath);
                return fileInfo.Exists ? fileInfo.Length : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// A folder that cannot be read adds whatever was summed before the failure; later siblings
        /// are not visited.
        /// </summary>
        private static long CalculateDirectorySize(string folderPath)
        {
            long size = 0;

            try
            {
                if (!Directory.Exists(folderPath))
                {
                    return 0;
                }

                foreach (string file in Directory.GetFiles(folderPath))
                {
                    size += GetFileSizeSafe(file);
                }

                foreach (string subDir in Directory.GetDirectories(folderPath))
                {
                    size += CalculateDirectorySize(subDir);
                }
            }
            catch (UnauthorizedAccessException)
            {
                /* Skip inaccessible directories */
            }
            catch (DirectoryNotFoundException)
            {
                /* Skip missing directories */
            }

            return size;
        }

        /// <summary>
        /// Checks if all specified paths exist in the file system.
        /// </summary>
        /// <param name="paths">A list of file and/or folder paths to check.</param>
        /// <returns>True if all paths exist; otherwise, false.</returns>
        public static bool AllPathsExist(List<string> paths)
        {
            if (paths == null)
                return false;

            // An empty list returns true.
            return paths.All(path => File.Exists(path) || Directory.Exists(path));
        }

        /// <summary>
        /// Gets all file paths from a list of file and/or folder paths.
        /// If a path is a file, it is included as is.
        /// If it is a folder, all files in that folder (recursively) are included.
        /// </summary>
        /// <param name="paths">A list of file and/or folder paths.</param>
        /// <returns>A list of all file paths, including those within folders.</returns>
        public static List<string> GetAllFilePaths(List<string> paths)
        {
            var allFiles = new List<string>();

            foreach (var path in paths)
            {
                if (File.Exists(path))
                {
                    allFiles.Add(path);
                }
                else if (Directory.Exists(path))
                {
                    allFiles.AddRange(GetFilesRecursively(path));
                }
            }

            return allFiles;
        }

        /// <summary>
        /// An inaccessible folder adds only the files gathered before the failure.
        /// </summary>
        private static List<string> GetFilesRecursively(string folderPath)
        {
            var result = new List<string>();

            try
            {
                if (!Directory.Exists(folderPath))
                    return result;

                result.AddRange(Directory.GetFiles(folderPath));

                // Recursively add files from subfolders
                foreach (var subDir in Directory.GetDirectories(folderPath))
                {
                    result.AddRange(GetFilesRecursively(subDir));
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Skip inaccessible folders
            }

            return result;
        }

        /// <summary>
        /// Checks if the specified folder has enough free space.
        /// </summary>
        /// <param name="folderPath">Path to the folder</param>
        /// <param name="requiredSize">Required free space in bytes</param>
        /// <returns>True if enough space, otherwise false</returns>
        public static bool HasEnoughFreeSpace(string folderPath, long requiredSize)
        {
            // Check if the folder is null or empty
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                throw new ArgumentException("Folder path cannot be null or empty", nameof(folderPath));
            }

            // Check if the folder exists, if not create it
            if (!Directory.Exists(folderPath))
            {
                // Creates a missing folder so its drive can be found; this can throw on an invalid
                // or forbidden path.
                Directory.CreateDirectory(folderPath);
            }

            string root = Path.GetPathRoot(Path.GetFullPath(folderPath));
            if (string.IsNullOrEmpty(root))
            {
                throw new InvalidOperationException("Could not determine the drive root for the folder path.");
            }

            var drive = new DriveInfo(root);
            // The comparison is strict, so exactly requiredSize free bytes returns false, and a
            // drive that is not ready reports no space.
            return drive.IsReady && drive.AvailableFreeSpace > requiredSize;
        }

        /// <summary>
        /// Chooses and creates a temporary work folder. The user temp drive is used when it has
        /// more than twice the required size free; otherwise the fixed drive with the most free
        /// space is used.
        /// </summary>
        public static string GetBestTempFolder(long? requiredSizeBytes = null)
        {
            string custom = "DalmeLio";
            try
            {
                string userTemp = Path.GetTempPath();

                string userRoot = Path.GetPathRoot(userTemp) ?? "C:\\";
                DriveInfo userDrive = null;
                try { userDrive = new DriveInfo(userRoot); } catch { }

                var drives = DriveInfo.GetDrives()
                                      .Where(d => d.IsReady
                                               && d.DriveType == DriveType.Fixed
                                               && d.AvailableFreeSpace > 0)
                                      .ToList();

                if (drives.Count == 0)
                {
                    string fallback = Path.Combine(userTemp, $"{custom}_{custom}_Temp");
                    Directory.CreateDirectory(fallback);
                    return fallback;
                }

                // For example, 10 GB required means more than 20 GB must be free on the temp
                // drive.
                if (requiredSizeBytes.HasValue && userDrive != null
                    && userDrive.AvailableFreeSpace > requiredSizeBytes.Value * 2)
                {
                    string path = Path.Combine(userTemp, $"{custom}_{custom}_Temp");
                    Directory.CreateDirectory(path);
                    return path;
                }

                string bestPath = Path.Combine(
                    drives.OrderByDescending(d => d.AvailableFreeSpace).First().RootDirectory.FullName,
                    $"{custom}_{custom}_Temp");
                Directory.CreateDirectory(bestPath);
                return bestPath;
            }
            catch
            {
                string sysTemp = Path.GetTempPath();
                string custom2 = Path.Combine(sysTemp, $"{custom}_{custom}_Temp");
                try { Directory.CreateDirectory(custom2); }
                catch
                {
                    return sysTemp;
                }

                return custom2;
            }
        }

        /// <summary>
        /// Deletes each file or folder tree; a failed deletion is ignored and the rest are still
        /// tried.
        /// </summary>
        public static void DeletePaths(List<string> paths)
        {
            foreach (var path in paths)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    else if (Directory.Exists(path))
                    {
                        Directory.Delete(path, recursive: true);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
