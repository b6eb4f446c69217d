/*
 * Relays events through publish/subscribe: Push sends an event both through the injected Publisher
 * and to the default PubSub hub, and subscriptions are held on that default hub.
 */
using DalmeLio.Core.Misc;
using PubSub;
using Serilog;
using System;
using System.Threading.Tasks;

namespace DalmeLio.Core.Services.Implementation
{
    public class TriggerService : ITriggerService 
    {
        private readonly Publisher _publisher;

        public TriggerService(Publisher publisher)
        {
            this._publisher = publisher;
        }

        public async Task Push<T>(T trigger)
        {
            await _publisher.Publish(trigger);
            PubSub.Hub.Default.PublishSafeAsync(trigger, Serilog.Log.Logger);
            await Task.CompletedTask;
        }


        public async Task Subscribe<T>(object subscriber, Action<T> handler)
        {
            // Skips the add when this subscriber already has this handler, so repeated calls do
            // not deliver an event twice.
            if (!PubSub.Hub.Default.Exists(subscriber, handler))
            {
                PubSub.Hub.Default.Subscribe(subscriber, handler);
            }
            
            await Task.CompletedTask;
        }

        public async Task Unsubscribe<T>(object subscriber, Action<T> handler = null)
        {
            PubSub.Hub.Default.Unsubscribe<T>(subscriber, handler);
            await Task.CompletedTask;
        }

        public void UnsubscribeFromAll(object subscriber)
        {
            PubSub.Hub.Default.Unsubscribe(subscriber);
        }
    }

}
