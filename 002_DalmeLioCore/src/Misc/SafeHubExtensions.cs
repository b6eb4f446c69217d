/*
 * Sends a message to PubSub Hub subscribers without letting their exceptions reach the caller.
 * Handlers for type T are fetched through reflection from the hub's non-public GetHandlers method.
 * Each handler's Token property is read, then either called as an Action or awaited as a Func
 * returning Task. A subscriber's exception is logged when a logger is given and otherwise dropped,
 * so one failing subscriber does not stop the rest.
 */
using PubSub;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DalmeLio.Core.Misc
{
    public static class SafeHubExtensions
    {
        public static async Task PublishSafeAsync<T>(this Hub hub, T data = default, ILogger logger = null)
        {
            // All handlers start before any is awaited, so async subscribers run concurrently.
            // With no handlers the array is empty and the await completes at once.
            var tasks = GetHandlers<T>(hub).Select(Invoke).ToArray();
            await Task.WhenAll(tasks);

            async Task Invoke(object subscription)
            {
                try
                {
                    switch (GetToken(subscription))
                    {
                        case Action<T> action: action(data); break;
                        case Func<T, Task> func: await func(data); break;
                        // A token of any other shape, including null from GetToken, is skipped.
                        default: return;
                    }
                }
                catch (Exception ex)
                {
                    logger?.Error(ex, "Subscribed recipient threw an exception:");
                }
            }
        }

        static object[] GetHandlers<T>(Hub hub)
        {
            try
            {
                // Get the private/internal Handlers method from the Hub
                return ((System.Collections.IEnumerable)typeof(Hub)
                    .GetMethod(
                        "GetHandlers",
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance
                    )
                    .MakeGenericMethod(typeof(T))
                    .Invoke(hub, null))
                    .Cast<object>()
                    .ToArray()
                    ;
            }
            catch
            {
                // If the method cannot be found or the call fails, the result is no handlers, so
                // publishing quietly does nothing.
                return Array.Empty<object>();
            }
        }

        /// <summary>
        /// Returns the token of a subscription.
        /// </summary>
        static object GetToken(object subscription)
        {
            try
            {
                // A subscription type without a Token property yields null through the
                // null-conditional call.
                return subscription
                    .GetType()
                    .GetProperty("Token")
                    ?.GetValue(subscription);
            }
            catch
            {
                return null;
            }
        }
    }
}
