/*
 * Keeps one open LiteDB database per job id in a static dictionary, creating its file under a
 * subfolder of the app's temp directory on first request. Later calls for the same id return the
 * cached instance. DeleteDatabaseFiles disposes and forgets the cached instance first, then
 * deletes two files named from the job id if they exist.
 */
using DalmeLio.Core.Models;
using LiteDB;
using System.Collections.Generic;
using System.IO;

internal static class LiteDbRegistry
{
    private readonly static Dictionary<int, LiteDatabase> databases = [];

    // Method to get or create a LiteDatabase instance for a specific jobId
    public static LiteDatabase GetDatabase(int jobId)
    {
        if (databases.TryGetValue(jobId, out LiteDatabase db))
        {
            return db;
        }

        string tempDir = DalmeLio.Core.Base.AppInfoProvider.Instance.TempDir + StringTable.Lookup(-1905614946);
        if (!Directory.Exists(tempDir))
            _ = Directory.CreateDirectory(tempDir);

        string dbPath = string.Format(StringTable.Lookup(-1905614924), tempDir, jobId);
        databases[jobId] = new(dbPath);
        return databases[jobId];
    }

    public static void DeleteDatabaseFiles(int jobId)
    {
        if (databases.TryGetValue(jobId, out LiteDatabase db))
        {
            // Disposed and removed together so a later GetDatabase for this id opens a fresh
            // instance instead of returning a disposed one.
            db.Dispose();
            _ = databases.Remove(jobId);
        }

        string tempDir = DalmeLio.Core.Base.AppInfoProvider.Instance.TempDir + StringTable.Lookup(-1905614946);
        if (File.Exists(tempDir + string.Format(StringTable.Lookup(-1905615003), jobId)))
        {
            File.Delete(tempDir + string.Format(StringTable.Lookup(-1905615003), jobId));
        }

        if (File.Exists(tempDir + string.Format(StringTable.Lookup(-1905614988), jobId)))
        {
            File.Delete(tempDir + string.Format(StringTable.Lookup(-1905614988), jobId));
        }
    }
}
