/*
 * Keeps one open LiteDB database per sync job id, each stored as a file in the Databases folder
 * under the app's temp directory, and deletes those files on request. GetDatabase opens a database
 * on first use and caches it. DeleteDatabaseFiles disposes of the cached instance and drops it
 * before removing the files.
 */
using System.Collections.Generic;

using DalmeLio.Core.Base;

using LiteDB;

internal static class DatabaseRegistry
{
    /// <summary>
    /// Cache keyed by job id. An entry stays until DeleteDatabaseFiles removes it, so repeated
    /// calls share one instance.
    /// </summary>
    private static readonly Dictionary<int, LiteDatabase> OpenedSyncJobDatabases;

    static DatabaseRegistry()
    {
        OpenedSyncJobDatabases = new Dictionary<int, LiteDatabase>();
    }

    public static LiteDatabase GetDatabase(int jobId)
    {
        if (OpenedSyncJobDatabases.TryGetValue(jobId, out LiteDatabase res))
            return res;

        string folderPath = AppInfoProvider.Instance.TempDir + "\\Databases";
        if (!System.IO.Directory.Exists(folderPath))
            System.IO.Directory.CreateDirectory(folderPath);

        // For job 7 this gives Filename=<TempDir>\Databases\SyncJob_7.Data.dat;
        string connectionString = $"Filename={folderPath}\\SyncJob_{jobId}.Data.dat;";
        OpenedSyncJobDatabases[jobId] = new LiteDatabase(connectionString);
        return OpenedSyncJobDatabases[jobId];
    }

    public static void DeleteDatabaseFiles(int jobId)
    {
        if (OpenedSyncJobDatabases.TryGetValue(jobId, out LiteDatabase db))
        {
            // The database is disposed of first, so its file is released before the delete below.
            db.Dispose();
            OpenedSyncJobDatabases.Remove(jobId);
        }

        string folderPath = AppInfoProvider.Instance.TempDir + "\\Databases";
        if (System.IO.File.Exists(folderPath + $"\\SyncJob_{jobId}.Data.dat"))
            System.IO.File.Delete(folderPath + $"\\SyncJob_{jobId}.Data.dat");

        // Also removes the companion -log file that LiteDB keeps beside the data file.
        if (System.IO.File.Exists(folderPath + $"\\SyncJob_{jobId}.Data-log.dat"))
            System.IO.File.Delete(folderPath + $"\\SyncJob_{jobId}.Data-log.dat");
    }
}
