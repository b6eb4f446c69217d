/*
 * Starts the local HTTP server with retries and registers EnsureAliveAsync as
 * Global.EnsureHttpServerAlive. StartAsync records the startup outcome in StartupCompletion, and
 * EnsureAliveAsync awaits it first, so callers wait for startup and see a failed startup rethrown.
 * After startup, a health probe runs only when the server has been idle for over 30 seconds; a
 * failed probe restarts the server.
 */
using System;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using Polly;
using Polly.Retry;
using HttpClient = RalroRel.HttpClient;
using HttpServer = RalroRel.HttpServer.HttpServer;

/// <summary>
/// Starts the local web server and keeps it responsive
/// </summary>
public static partial class ServerWatchdog
{
    private static readonly TaskCompletionSource<bool> StartupCompletion = new TaskCompletionSource<bool>();
    /// <summary>
    /// Handles any exception with up to three retries after the first attempt; GetRetryDelay
    /// supplies each wait.
    /// </summary>
    private static readonly AsyncRetryPolicy RetryPolicy = Policy.Handle<Exception>().WaitAndRetryAsync(3, GetRetryDelay);

    private static async Task EnsureAliveAsync()
    {
        // Awaiting a faulted task rethrows the startup exception.
        if (StartupCompletion.Task.IsCompleted && StartupCompletion.Task.IsFaulted)
            await StartupCompletion.Task;

        if (!StartupCompletion.Task.IsCompleted)
            await StartupCompletion.Task;

        if ((DateTime.Now - HttpServer.LastAccess).TotalSeconds > 30d)
        {
            await RetryPolicy.ExecuteAsync(async () =>
            {
                bool failed = false;
                try
                {
                    await CheckHealthAsync();
                }
                catch
                {
                    failed = true;
                }

                // If the probe after the restart also throws, the policy retries the whole block,
                // restart included.
                if (failed)
                {
                    HttpServer.Restart();
                    await Task.Delay(500);
                    await CheckHealthAsync();
                }
            });
        }
    }

    public static async Task StartAsync()
    {
        Global.EnsureHttpServerAlive = EnsureAliveAsync;
        try
        {
            await RetryPolicy.ExecuteAsync(async () =>
            {
                HttpServer.Start();
                await Task.Delay(100);
                await CheckHealthAsync();
            });
            // Set only after a passing probe, so waiters in EnsureAliveAsync resume once the
            // server is known to answer.
            StartupCompletion.SetResult(true);
            McpBridgeHost.PublishDiscoveryFile();
        }
        catch (Exception ex)
        {
            StartupCompletion.SetException(ex);
            throw;
        }
    }

    private static async Task CheckHealthAsync()
    {
        using (HttpClient client = new HttpClient(string.Format(StringTable.Lookup(-1905532314), HttpServer.Port), StringTable.Lookup(-1905532406)))
        {
            await client.GetResponseAsync(true);
            if (client.ResponseText != StringTable.Lookup(-1905532396))
                throw new Exception(StringTable.Lookup(-1905532385));
        }
    }
}
