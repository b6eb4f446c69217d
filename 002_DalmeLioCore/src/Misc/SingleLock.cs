/*
 * Gives an async lock per string key. Callers awaiting LockAsync with the same key go through one
 * at a time, and disposing the returned object lets the next caller in.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace DalmeLio.Core.Misc
{
    public static class SingleLock
    {
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new();

        public static async Task<IDisposable> LockAsync(string lockId)
        {
            // One single-slot semaphore is created for each distinct key. It stays in the static
            // dictionary, because this class never removes entries.
            var semaphore = _locks.GetOrAdd(lockId, _ => new SemaphoreSlim(1, 1));
            await semaphore.WaitAsync();
            return new Releaser(semaphore);
        }

        private sealed class Releaser : IDisposable
        {
            private readonly SemaphoreSlim _semaphore;
            public Releaser(SemaphoreSlim semaphore) => _semaphore = semaphore;
            public void Dispose() => _semaphore.Release();
        }
    }
}
