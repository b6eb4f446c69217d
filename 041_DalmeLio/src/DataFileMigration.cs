/*
 * Moves a data file from its old name to its new name inside the application's data directory. Any
 * file already under the new name is first moved aside to a timestamped backup, and any exception
 * is caught and dropped.
 */
using System;
using System.IO;
using DalmeLio.Core.Base;

public static class DataFileMigration
{
    public static void MigrateDataFiles()
    {
        try
        {
            var dataDir = AppInfoProvider.Instance.DataDir;
            var oldFile = Path.Combine(dataDir, StringTable.Lookup(807477143));
            var newFile = Path.Combine(dataDir, StringTable.Lookup(807477229));

            if (File.Exists(oldFile))
            {
                if (File.Exists(newFile))
                {
                    var stamp = DateTime.Now.ToString(StringTable.Lookup(807477243));
                    var backupFile = Path.Combine(dataDir, StringTable.Lookup(807477200) + stamp + StringTable.Lookup(807477212));
                    // The new name has to be free before the move below, because File.Move throws
                    // when the target exists.
                    File.Move(newFile, backupFile);
                }

                File.Move(oldFile, newFile);
            }
        }
        catch (Exception)
        {
        }
    }
}
