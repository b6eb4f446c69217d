using System;
using System.Globalization;
using System.IO;
/// <summary>
/// Appends to LocalApplicationData\DalmeLio\logs\error.log. It does not use GetDataDirectory, so the
/// path never follows a configured data directory.
/// </summary>
public static class ErrorLogger
{
    public static void WriteErrorLog(string message, Exception ex)
    {
        // get path for local_app_data/DalmeLio/logs
        var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DalmeLio", "logs");

        // check if log directory exist or create new one
        if (!Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        // write message to error.log
        using var w = new StreamWriter(Path.Combine(directory, "error.log"), true);
        w.WriteLine($"{message}:");
        // InvariantCulture keeps the date format the same on every machine.
        w.WriteLine($"date:{DateTime.Now.ToString(CultureInfo.InvariantCulture)}");
        w.WriteLine();
        // Walks the inner-exception chain so every nested cause is logged, outermost first.
        while (ex != null)
        {
            w.WriteLine(ex.GetType().FullName);
            w.WriteLine("Message : " + ex.Message);
            w.WriteLine("StackTrace : " + ex.StackTrace);
            ex = ex.InnerException;
        }
    }
}
