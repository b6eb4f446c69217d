// Replacement for the EasyCaching.InMemory package (not served here): a named in-memory caching
// provider for EasyCaching.Core (registered with options.UseInMemory(name) and found through
// IEasyCachingProviderFactory.GetCachingProvider(name)). Entries live in a dictionary with an absolute
// expiry; an expired entry counts as missing and is dropped when met.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using EasyCaching.Core;
using EasyCaching.Core.Configurations;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace EasyCaching.InMemory
{
    public class DefaultInMemoryCachingProvider : EasyCachingAbstractProvider
    {
        private readonly ConcurrentDictionary<string, Entry> _store = new ConcurrentDictionary<string, Entry>();

        private sealed class Entry
        {
            public object Value;
            public DateTime ExpiresAt;
        }

        public DefaultInMemoryCachingProvider(string name)
            : base(null, new BaseProviderOptions())
        {
            ProviderName = name;
            ProviderType = CachingProviderType.InMemory;
            ProviderStats = new CacheStats();
            IsDistributedProvider = false;
        }

        private bool TryRead(string key, out Entry entry)
        {
            if (_store.TryGetValue(key, out entry))
            {
                if (entry.ExpiresAt > DateTime.UtcNow)
                    return true;
                _store.TryRemove(key, out _);
            }

            entry = null;
            return false;
        }

        private static DateTime ExpiryOf(TimeSpan expiration)
        {
            // A zero or negative expiration gives an entry that never expires in this stub,
            // whereas EasyCaching's in-memory provider rejects such an expiration with an
            // ArgumentOutOfRangeException before storing anything.
            if (expiration <= TimeSpan.Zero || expiration == TimeSpan.MaxValue || DateTime.UtcNow > DateTime.MaxValue - expiration)
                return DateTime.MaxValue;
            return DateTime.UtcNow + expiration;
        }

        private IEnumerable<string> LiveKeys(string prefix)
        {
            return _store.Keys.Where(k => k.StartsWith(prefix ?? string.Empty, StringComparison.Ordinal) && TryRead(k, out _));
        }

        private CacheValue<T> Read<T>(string key)
        {
            if (TryRead(key, out var entry))
            {
                ProviderStats.OnHit();
                return new CacheValue<T>((T)entry.Value, true);
            }

            ProviderStats.OnMiss();
            return CacheValue<T>.NoValue;
        }

        /// <summary>
        /// This stub returns its ConcurrentDictionary of entries, not the IInMemoryCaching object
        /// that EasyCaching's provider returns, so code that casts the result to that type gets an
        /// InvalidCastException here.
        /// </summary>
        public override object BaseGetDatabase() => _store;

        public override bool BaseExists(string cacheKey) => TryRead(cacheKey, out _);

        public override Task<bool> BaseExistsAsync(string cacheKey, CancellationToken cancellationToken = default) => Task.FromResult(BaseExists(cacheKey));

        public override void BaseFlush() => _store.Clear();

        public override Task BaseFlushAsync(CancellationToken cancellationToken = default)
        {
            BaseFlush();
            return Task.CompletedTask;
        }

        public override CacheValue<T> BaseGet<T>(string cacheKey, Func<T> dataRetriever, TimeSpan expiration)
        {
            var cached = Read<T>(cacheKey);
            if (cached.HasValue)
                return cached;

            // This stub takes no lock around the retriever, so callers that miss the same key at
            // the same time each run it, and the last write stays. EasyCaching's provider first
            // adds a key_Lock entry and makes the other callers sleep and retry.
            var value = dataRetriever();
            // A null from the retriever is never stored in this stub. EasyCaching's provider
            // caches it when its CacheNulls option is set.
            if (value == null)
                return CacheValue<T>.NoValue;

            BaseSet(cacheKey, value, expiration);
            return new CacheValue<T>(value, true);
        }

        public override CacheValue<T> BaseGet<T>(string cacheKey) => Read<T>(cacheKey);

        public override IEnumerable<string> BaseGetAllKeysByPrefix(string prefix) => LiveKeys(prefix).ToList();

        public override Task<IEnumerable<string>> BaseGetAllKeysByPrefixAsync(string prefix, CancellationToken cancellationToken = default) => Task.FromResult(BaseGetAllKeysByPrefix(prefix));

        public override IDictionary<string, CacheValue<T>> BaseGetAll<T>(IEnumerable<string> cacheKeys) => cacheKeys.Distinct().ToDictionary(k => k, Read<T>);

        public override Task<IDictionary<string, CacheValue<T>>> BaseGetAllAsync<T>(IEnumerable<string> cacheKeys, CancellationToken cancellationToken = default) => Task.FromResult(BaseGetAll<T>(cacheKeys));

        public override async Task<CacheValue<T>> BaseGetAsync<T>(string cacheKey, Func<Task<T>> dataRetriever, TimeSpan expiration, CancellationToken cancellationToken = default)
        {
            var cached = Read<T>(cacheKey);
            if (cached.HasValue)
                return cached;

            // Here too no lock is taken while the retriever is awaited, unlike EasyCaching's
            // provider, and a null result is never cached, whatever CacheNulls says.
            var value = await dataRetriever();
            if (value == null)
                return CacheValue<T>.NoValue;

            BaseSet(cacheKey, value, expiration);
            return new CacheValue<T>(value, true);
        }

        public override Task<object> BaseGetAsync(string cacheKey, Type type, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(TryRead(cacheKey, out var entry) ? entry.Value : null);
        }

        public override Task<CacheValue<T>> BaseGetAsync<T>(string cacheKey, CancellationToken cancellationToken = default) => Task.FromResult(Read<T>(cacheKey));

        public override IDictionary<string, CacheValue<T>> BaseGetByPrefix<T>(string prefix) => BaseGetAll<T>(LiveKeys(prefix).ToList());

        public override Task<IDictionary<string, CacheValue<T>>> BaseGetByPrefixAsync<T>(string prefix, CancellationToken cancellationToken = default) => Task.FromResult(BaseGetByPrefix<T>(prefix));

        public override int BaseGetCount(string prefix = "") => LiveKeys(prefix).Count();

        public override Task<int> BaseGetCountAsync(string prefix = "", CancellationToken cancellationToken = default) => Task.FromResult(BaseGetCount(prefix));

        public override void BaseRemove(string cacheKey) => _store.TryRemove(cacheKey, out _);

        public override void BaseRemoveAll(IEnumerable<string> cacheKeys)
        {
            foreach (var key in cacheKeys)
                BaseRemove(key);
        }

        public override Task BaseRemoveAllAsync(IEnumerable<string> cacheKeys, CancellationToken cancellationToken = default)
        {
            BaseRemoveAll(cacheKeys);
            return Task.CompletedTask;
        }

        public override Task BaseRemoveAsync(string cacheKey, CancellationToken cancellationToken = default)
        {
            BaseRemove(cacheKey);
            return Task.CompletedTask;
        }

        public override void BaseRemoveByPrefix(string prefix) => BaseRemoveAll(_store.Keys.Where(k => k.StartsWith(prefix ?? string.Empty, StringComparison.Ordinal)).ToList());

        public override Task BaseRemoveByPrefixAsync(string prefix, CancellationToken cancellationToken = default)
        {
            BaseRemoveByPrefix(prefix);
            return Task.CompletedTask;
        }

        /// <summary>The pattern uses * for any run of characters.</summary>
        public override void BaseRemoveByPattern(string pattern)
        {
            var regex = new Regex("^" + Regex.Escape(pattern ?? string.Empty).Replace("\\*", ".*") + "$");
            BaseRemoveAll(_store.Keys.Where(k => regex.IsMatch(k)).ToList());
        }

        public override Task BaseRemoveByPatternAsync(string pattern, CancellationToken cancellationToken = default)
        {
            BaseRemoveByPattern(pattern);
            return Task.CompletedTask;
        }

        public override void BaseSet<T>(string cacheKey, T cacheValue, TimeSpan expiration)
        {
            _store[cacheKey] = new Entry { Value = cacheValue, ExpiresAt = ExpiryOf(expiration) };
        }

        public override void BaseSetAll<T>(IDictionary<string, T> values, TimeSpan expiration)
        {
            foreach (var pair in values)
                BaseSet(pair.Key, pair.Value, expiration);
        }

        public override Task BaseSetAllAsync<T>(IDictionary<string, T> values, TimeSpan expiration, CancellationToken cancellationToken = default)
        {
            BaseSetAll(values, expiration);
            return Task.CompletedTask;
        }

        public override Task BaseSetAsync<T>(string cacheKey, T cacheValue, TimeSpan expiration, CancellationToken cancellationToken = default)
        {
            BaseSet(cacheKey, cacheValue, expiration);
            return Task.CompletedTask;
        }

        public override bool BaseTrySet<T>(string cacheKey, T cacheValue, TimeSpan expiration)
        {
            if (TryRead(cacheKey, out _))
                return false;
            BaseSet(cacheKey, cacheValue, expiration);
            return true;
        }

        public override Task<bool> BaseTrySetAsync<T>(string cacheKey, T cacheValue, TimeSpan expiration, CancellationToken cancellationToken = default) => Task.FromResult(BaseTrySet(cacheKey, cacheValue, expiration));

        public override TimeSpan BaseGetExpiration(string cacheKey)
        {
            if (!TryRead(cacheKey, out var entry) || entry.ExpiresAt == DateTime.MaxValue)
                return TimeSpan.Zero;
            return entry.ExpiresAt - DateTime.UtcNow;
        }

        public override Task<TimeSpan> BaseGetExpirationAsync(string cacheKey, CancellationToken cancellationToken = default) => Task.FromResult(BaseGetExpiration(cacheKey));

        public override ProviderInfo BaseGetProviderInfo()
        {
            return new ProviderInfo
            {
                ProviderName = ProviderName,
                ProviderType = ProviderType,
                CacheStats = ProviderStats,
                IsDistributedProvider = false,
            };
        }
    }

    public static class EasyCachingOptionsExtensions
    {
        /// <summary>Registers a named in-memory provider.</summary>
        public static EasyCachingOptions UseInMemory(this EasyCachingOptions options, string name = "DefaultInMemory")
        {
            options.RegisterExtension(new InMemoryOptionsExtension(name));
            return options;
        }

        private sealed class InMemoryOptionsExtension : IEasyCachingOptionsExtension
        {
            private readonly string _name;

            public InMemoryOptionsExtension(string name)
            {
                _name = name;
            }

            public void AddServices(IServiceCollection services)
            {
                // The factory the callers ask for the provider by name (each provider package adds it).
                services.TryAddSingleton<IEasyCachingProviderFactory, DefaultEasyCachingProviderFactory>();
                services.AddSingleton<IEasyCachingProvider>(new DefaultInMemoryCachingProvider(_name));
            }
        }
    }
}
