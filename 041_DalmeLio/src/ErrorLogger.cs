/*
 * Appends a crash report to a log file under the local application data folder, creating the
 * folder when needed. Each report has a header line with the caller's label and the current time,
 * then the type, message and stack trace of the exception and of each inner exception in turn.
 */
using System;
using System.Globalization;
using System.IO;

public static class ErrorLogger
{
    public static void LogError(string CrashReport, Exception InnerException)
    {
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Backup", "Crashes");

        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // Passing true opens the file for appending, so reports from earlier calls are kept.
        var writer = new StreamWriter(Path.Combine(dir, "CrashReport.log"), true);

        try
        {
            writer.WriteLine(CrashReport+" CrashReport");
            writer.WriteLine("Date: " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
            writer.WriteLine();

            var exception = InnerException;

            // A null exception writes only the header and date lines.
            while (exception != null)
            {
                writer.WriteLine(exception.GetType().FullName);
                writer.WriteLine("Message: " + exception.Message);
                writer.WriteLine("StackTrace: " + exception.StackTrace);

                exception = exception.InnerException;
            }
        }
        finally
        {
            writer.Dispose();
        }
    }
}
