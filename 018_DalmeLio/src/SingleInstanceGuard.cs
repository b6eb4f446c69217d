/*
 * Keeps one process per data directory by means of a named mutex derived from that directory,
 * retrying the caller's notify callback while another process holds it. WaitForAcquire returns
 * true once a running instance accepts the notification. It returns false when this process owns
 * the mutex, and also after 30 seconds of polling every 250 ms.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using DalmeLio.Core.Base;

public static class SingleInstanceGuard
{
    /// <summary>
    /// Keeps the owned mutex referenced after TryAcquire returns; it stays null if acquisition
    /// never succeeds.
    /// </summary>
    private static Mutex instanceMutex;
    private static readonly TimeSpan WaitTimeout = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(250);

    public static Boolean WaitForAcquire(Func<Boolean> tryNotifyRunningInstance)
    {
        if (tryNotifyRunningInstance())
            return true;

        if (TryAcquire())
            return false;

        DateTime deadline = DateTime.UtcNow + WaitTimeout;

        while (DateTime.UtcNow < deadline)
        {
            Thread.Sleep(PollInterval);

            if (tryNotifyRunningInstance())
                return true;

            if (TryAcquire())
                return false;
        }

        ErrorLogger.WriteErrorLog(StringTable.Lookup(-1905533078), new TimeoutException(String.Format(StringTable.Lookup(-1905533184), WaitTimeout.TotalSeconds)));
        return false;
    }

    private static Boolean TryAcquire()
    {
        var mutex = new Mutex(false, GetMutexName());

        try
        {
            // A zero timeout never blocks. An AbandonedMutexException still grants ownership, so
            // the code falls through and keeps the mutex.
            if (!mutex.WaitOne(0))
            {
                mutex.Dispose();
                return false;
            }
        }
        catch (AbandonedMutexException)
        {
        }

        instanceMutex = mutex;
        return true;
    }

    private static String GetMutexName()
    {
        // Trimming and upper-casing let paths that differ only in case or by a trailing backslash
        // share one name. The suffix is made from 8 of the 32 hash bytes.
        String dataDir = AppInfoProvider.Instance.DataDir.TrimEnd('\\').ToUpperInvariant();

        using (SHA256 sha = SHA256.Create())
        {
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(dataDir));
            return StringTable.Lookup(-1905534739) + BitConverter.ToString(hash, 0, 8).Replace(StringTable.Lookup(-1905539270), String.Empty);
        }
    }
}
