using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace NeatView.Misc
{
    /// <summary>
    /// Light performance counters: how often a point is passed (Count) and how long a block
    /// takes (using Measure). Read with Snapshot.
    /// </summary>
    public static class PerfProbe
    {
        private static readonly ConcurrentDictionary<string, Entry> Entries = new ConcurrentDictionary<string, Entry>();

        public static void Count(string name)
        {
            Interlocked.Increment(ref Get(name).Count);
        }

        /// <summary>Times the block until the returned object is disposed.</summary>
        public static IDisposable Measure(string name) => new Measurement(Get(name));

        /// <summary>Name, count and total milliseconds of every probe.</summary>
        public static IReadOnlyList<(string Name, long Count, double TotalMilliseconds)> Snapshot()
        {
            return Entries
                .OrderBy(e => e.Key, StringComparer.Ordinal)
                .Select(e => (e.Key, Interlocked.Read(ref e.Value.Count), Interlocked.Read(ref e.Value.Ticks) * 1000.0 / Stopwatch.Frequency))
                .ToList();
        }

        private static Entry Get(string name) => Entries.GetOrAdd(name ?? string.Empty, _ => new Entry());

        private sealed class Entry
        {
            public long Count;
            public long Ticks;
        }

        private sealed class Measurement : IDisposable
        {
            private readonly Entry _entry;
            private readonly long _start = Stopwatch.GetTimestamp();
            private int _disposed;

            public Measurement(Entry entry)
            {
                _entry = entry;
            }

            public void Dispose()
            {
                if (Interlocked.Exchange(ref _disposed, 1) != 0)
                    return;
                Interlocked.Increment(ref _entry.Count);
                Interlocked.Add(ref _entry.Ticks, Stopwatch.GetTimestamp() - _start);
            }
        }
    }
}
