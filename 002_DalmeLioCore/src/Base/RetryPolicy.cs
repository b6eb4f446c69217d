using System;
using System.Net;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using RalroRel;

namespace DalmeLio.Core.Base
{
    /// <summary>
    /// Makes it easy to apply retry policy.
    /// </summary>
    public static class RetryPolicy
    {
        /// <summary>
        /// Returns true if an exception is transient, false if exception is definitely non-transient
        /// and is known.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static async Task<bool> IsTransientException(Exception ex)
        {
            switch (ex)
            {
                // Cancellation is never retried, whether it came from the caller's token or from a
                // timed-out HttpClient call.
                case OperationCanceledException _:
                    return false;

                // Inner exception could have more details.
                case HttpRequestExceptionEx hre:
                    // Code 0 means no HTTP status was received, so only the inner exception can
                    // decide.
                    if (hre.Code == 0)
                    {
                        // With no inner exception the failure is treated as non-transient.
                        return hre.InnerException != null && (await IsTransientException(hre.InnerException));
                    }

                    return IsTransientHttpError(hre.Code);

                // Inner exception could have more details.
                case HttpRequestException _:
                    var innerEx = ex.InnerException;
                    // An HttpRequestException without an inner WebException is assumed transient;
                    // with one, its status decides.
                    return innerEx is WebException innerWex ? IsTransientConnectionError(innerWex) : true;

                case WebException wex:
                    return IsTransientConnectionError(wex);

                // Exceptions below should not normally be wrapped in HttpRequestException.
                case System.Net.Sockets.SocketException _:
                case TimeoutException _:
                    return true;

                // Unknown exception types are never retried.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Default HTTP status codes that are considered transient.
        /// </summary>
        /// <param name="httpStatus"></param>
        /// <returns></returns>
        private static bool IsTransientHttpError(int httpStatus)
        {
            // Only server-side failures, timeouts and throttling count; 4xx client errors other
            // than 408 and 429 are final.
            switch (httpStatus)
            {
                case 408: // Request Timeout
                case 500: // Internal Server Error
                case 502: // Bad Gateway
                case 503: // Service Unavailable
                case 504: // Gateway Timeout
                case 429: // Too Many Requests
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Default (transient) connection status codes.
        /// </summary>
        /// <param name="webEx"></param>
        /// <returns></returns>
        private static bool IsTransientConnectionError(WebException webEx)
        {
            // These statuses mean the connection failed before a usable reply; protocol and trust
            // errors are not listed and so are final.
            switch (webEx.Status)
            {
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.ConnectionClosed:
                case WebExceptionStatus.Timeout:
                case WebExceptionStatus.ReceiveFailure:
                case WebExceptionStatus.SendFailure:
                case WebExceptionStatus.PipelineFailure:
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.KeepAliveFailure:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Makes multiple attempts to execute a certain action, optionally using exponential backoff.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="retriesCount"></param>
        /// <param name="action"></param>
        /// <param name="shouldRetry"></param>
        /// <param name="getRetryAfter"></param>
        /// <param name="useExponentialBackoff"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static async Task<T> ExecuteWithRetry<T>(int retriesCount, Func<Task<T>> action,
            Func<Exception, Task<bool>> shouldRetry, Func<Exception, TimeSpan?> getRetryAfter,
            bool useExponentialBackoff, CancellationToken token = default)
        {
            // Counts only retries granted by shouldRetry; waits asked for by getRetryAfter do not
            // use up the budget.
            int retryErrorsCount = 0;

            while (true)
            {
                // Captured so a rethrow keeps the original stack trace.
                ExceptionDispatchInfo retryError;
                try
                {
                    // Any exception from action, including one thrown synchronously, is routed
                    // through the retry logic below.
                    return await action();
                }
                catch (OperationCanceledException)
                {
                    // Let the caller know operation was cancelled.
                    throw;
                }
                catch (Exception errorCaught)
                {
                    retryError = ExceptionDispatchInfo.Capture(errorCaught);
                }

                // Will the caller have us retry?
                TimeSpan? retryAfter = getRetryAfter(retryError.SourceException);
                // A positive retry-after wins over shouldRetry and retries without limit for as
                // long as the server keeps asking.
                if (retryAfter != null && retryAfter.Value > TimeSpan.Zero)
                {
                    // Passing the token makes cancellation during the wait throw instead of
                    // retrying.
                    await Task.Delay(retryAfter.Value, token);
                }
                else if (await shouldRetry(retryError.SourceException))
                {
                    // With retriesCount 0 the first transient failure is rethrown; with 3 the
                    // action runs at most four times on this path.
                    if (retryErrorsCount >= retriesCount)
                    {
                        retryError.Throw();
                    }

                    retryErrorsCount++;

                    if (useExponentialBackoff)
                    {
                        // Delays grow as 2, 4, 8 seconds for retries 1, 2, 3; without backoff the
                        // retry is immediate.
                        await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, retryErrorsCount)), token);
                    }
                }
                else
                {
                    // Non-transient errors are rethrown at once with their original stack.
                    retryError.Throw();
                }
            }
        }
    }
}
