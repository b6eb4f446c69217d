// Stub: a small replacement for the PubSub library (not served by NuGet here).
// Only the members DalmeLio calls: Hub.Default, Exists, Subscribe, Unsubscribe and the
// non-public GetHandlers<T>() that SafeHubExtensions reads through reflection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PubSub
{
    public class Hub
    {
        internal class Handler
        {
            public WeakReference Sender { get; set; }
            public Type Type { get; set; }
            public Delegate Action { get; set; }
            public object Token => Action;
        }

        private readonly List<Handler> _handlers = new List<Handler>();
        private readonly object _locker = new object();

        public static Hub Default { get; } = new Hub();

        public bool Exists<T>(object subscriber, Action<T> handler)
        {
            lock (_locker)
                return _handlers.Any(h => Equals(h.Sender.Target, subscriber) && h.Type == typeof(T) && (handler == null || Equals(h.Action, handler)));
        }

        public void Subscribe<T>(object subscriber, Action<T> handler)
        {
            lock (_locker)
                _handlers.Add(new Handler { Sender = new WeakReference(subscriber), Type = typeof(T), Action = handler });
        }

        public void Unsubscribe<T>(object subscriber, Action<T> handler = null)
        {
            lock (_locker)
                _handlers.RemoveAll(h => !h.Sender.IsAlive || (Equals(h.Sender.Target, subscriber) && h.Type == typeof(T) && (handler == null || Equals(h.Action, handler))));
        }

        public void Unsubscribe(object subscriber)
        {
            lock (_locker)
                _handlers.RemoveAll(h => !h.Sender.IsAlive || Equals(h.Sender.Target, subscriber));
        }

        internal IEnumerable<Handler> GetHandlers<T>()
        {
            lock (_locker)
            {
                _handlers.RemoveAll(h => !h.Sender.IsAlive);
                return _handlers.Where(h => h.Type.IsAssignableFrom(typeof(T))).ToList();
            }
        }
    }
}
