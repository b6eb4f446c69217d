/*
 * Starts the embedded HTTP server at startup and keeps it responsive afterwards. InitializeAsync
 * starts it under a retry policy, confirms it with a health request, records the outcome in a
 * shared completion source and installs EnsureAliveAsync as the global liveness hook.
 * EnsureAliveAsync waits on that outcome, rethrowing any startup failure, and checks health again
 * only when the server has been idle for more than 30 seconds, restarting it when the check fails.
 */
using Microsoft.Extensions.Logging;
using Polly;
using System;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using RalroRel;
using RalroRel.HttpServer;

public static partial class BackgroundTasks
{
    private static readonly TaskCompletionSource<bool> serverReady = new TaskCompletionSource<bool>();

    /// <summary>
    /// Polly repeats a failing action up to 3 more times, so 4 attempts in all, with RetryDelay
    /// choosing the wait before each retry.
    /// </summary>
    private static readonly Polly.Retry.AsyncRetryPolicy retryPolicy = Policy.Handle<Exception>().WaitAndRetryAsync(3, BackgroundTasks.RetryDelay);

    private async static Task EnsureAliveAsync()
    {
        // Awaiting a faulted task rethrows the startup exception to the caller.
        if (serverReady.Task.IsCompleted && serverReady.Task.IsFaulted)
            await serverReady.Task;
        if (!serverReady.Task.IsCompleted)
            await serverReady.Task;
        // For example, 45 seconds since the last access exceeds 30 and triggers a check, while 10
        // seconds skips it.
        double totalSeconds = (DateTime.Now - HttpServer.LastAccess).TotalSeconds;
        if (totalSeconds > 30.0)
            await retryPolicy.ExecuteAsync(async () =>
            {
                try
                {
                    await CheckHealthAsync();
                }
                catch
                {
                    // When the check fails, the server is restarted and checked once more; if that
                    // check also fails, the retry policy repeats the whole block.
                    HttpServer.Restart();
                    await Task.Delay(500);
                    await CheckHealthAsync();
                }
            });
    }

    public async static Task InitializeAsync()
    {
        Global.EnsureHttpServerAlive = EnsureAliveAsync;
        try
        {
            await retryPolicy.ExecuteAsync(async () =>
            {
                HttpServer.Start();
                await Task.Delay(100);
                await CheckHealthAsync();
            });
            serverReady.SetResult(true);
            // The MCP proxy finds the running program through the discovery file (port and token).
            McpBridgeHost.PublishDiscoveryFile();
        }
        catch (Exception ex)
        {
            serverReady.SetException(ex);
            throw;
        }
    }

    private async static Task CheckHealthAsync()
    {
        using (HttpClient httpClient = new HttpClient(string.Format(StringTable.GetString(807476907), HttpServer.Port), StringTable.GetString(807476879)))
        {
            await httpClient.GetResponseAsync(true);
            if (httpClient.ResponseText != StringTable.GetString(807476889))
                throw new Exception(StringTable.GetString(807476962));
        }
    }
}
