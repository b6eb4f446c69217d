using System;
using System.Collections.Generic;
using System.Linq;

namespace NeatView.Misc
{
    /// <summary>
    /// Counts live instances per type through weak references, to spot view models that are
    /// never released.
    /// </summary>
    public static class LeakTracker
    {
        private static readonly List<WeakReference> Tracked = new List<WeakReference>();

        public static void Track(object instance)
        {
            if (instance == null)
                return;
            lock (Tracked)
            {
                if (Tracked.Count > 0 && Tracked.Count % 1024 == 0)
                    Tracked.RemoveAll(r => !r.IsAlive);
                Tracked.Add(new WeakReference(instance));
            }
        }

        /// <summary>The number of tracked instances still alive, per type name.</summary>
        public static IDictionary<string, int> GetAliveCounts()
        {
            lock (Tracked)
            {
                Tracked.RemoveAll(r => !r.IsAlive);
                return Tracked
                    .Select(r => r.Target)
                    .Where(t => t != null)
                    .GroupBy(t => t.GetType().FullName)
                    .ToDictionary(g => g.Key, g => g.Count());
            }
        }
    }
}
