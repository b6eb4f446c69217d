using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DalmeLio.Transfers.GUI.ViewModels
{
    /// <summary>
    /// Turns the running total of transferred bytes into a speed: the bytes gained over the last
    /// few seconds divided by the time they took. Progress events come from the transfer's worker
    /// threads, so every member takes the lock.
    /// </summary>
    public sealed class TransferSpeedSampler
    {
        private static readonly TimeSpan Window = TimeSpan.FromSeconds(5);

        private readonly object _sync = new object();
        private readonly Queue<(TimeSpan Time, long Bytes)> _samples = new Queue<(TimeSpan Time, long Bytes)>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private (TimeSpan Time, long Bytes) _last;

        /// <summary>
        /// Bytes per second between the oldest and the newest sample; 0 until two samples lie
        /// apart in time.
        /// </summary>
        public long BytesPerSecond
        {
            get
            {
                lock (_sync)
                {
                    if (_samples.Count < 2)
                        return 0;

                    var first = _samples.Peek();
                    var seconds = (_last.Time - first.Time).TotalSeconds;
                    if (seconds <= 0)
                        return 0;

                    return (long)((_last.Bytes - first.Bytes) / seconds);
                }
            }
        }

        /// <summary>
        /// Records the transfer's total of transferred bytes now. A total lower than the last one
        /// (items reset for a retry) starts the sampling over.
        /// </summary>
        public void Update(long transferredBytes)
        {
            lock (_sync)
            {
                if (_samples.Count > 0 && transferredBytes < _last.Bytes)
                    _samples.Clear();

                _last = (_clock.Elapsed, transferredBytes);
                _samples.Enqueue(_last);

                while (_samples.Count > 2 && _last.Time - _samples.Peek().Time > Window)
                    _samples.Dequeue();
            }
        }

        public void Reset()
        {
            lock (_sync)
            {
                _samples.Clear();
            }
        }
    }
}
