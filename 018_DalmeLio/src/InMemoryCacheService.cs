/*
 * Implements the application's cache service on top of an EasyCaching in-memory provider. The
 * constructor builds a private service container, registers one named in-memory provider and
 * fetches it back by the same name, so both lookups must use the same key. Writes and GetOrAdd
 * store entries for thirty days. The remaining methods pass keys or prefixes straight to the
 * provider.
 */
using EasyCaching.Core;
using EasyCaching.InMemory;
using DalmeLio.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class InMemoryCacheService : ICacheService
{
    private readonly DefaultInMemoryCachingProvider cachingProvider;

    public InMemoryCacheService()
    {
        var services = new ServiceCollection();
        _ = services.AddEasyCaching(x => x.UseInMemory(StringTable.Lookup(-1905622300)));
        var builder = services.BuildServiceProvider();
        var factory = builder.GetService<IEasyCachingProviderFactory>();
        cachingProvider = factory.GetCachingProvider(StringTable.Lookup(-1905622300)) as DefaultInMemoryCachingProvider;
    }

    public T GetOrAdd<T>(string key, Func<T> f)
    {
        // On a miss the provider calls f, stores its result with the same thirty-day expiry and
        // returns it.
        return cachingProvider.Get(key, f, TimeSpan.FromDays(30)).Value;
    }

    public void Set(string key, object value)
    {
        cachingProvider.Set(key, value, TimeSpan.FromDays(30));
    }

    public void Remove(string key)
    {
        cachingProvider.Remove(key);
    }

    public bool Exists(string key)
    {
        return cachingProvider.Exists(key);
    }

    public void Clear()
    {
        cachingProvider.Flush();
    }

    public List<T> GetAllWithPrefix<T>(string trackingPrefix)
    {
        return [.. cachingProvider.GetByPrefix<T>(trackingPrefix).Values.Select(o => o.Value)];
    }

    public T Get<T>(string key)
    {
        // A missing or expired key yields default(T), for example null for reference types or 0
        // for int.
        CacheValue<T> cacheValue = cachingProvider.Get<T>(key);
        return cacheValue.HasValue ? cacheValue.Value : default;
    }

    public List<KeyValuePair<string, object>> GetAllWithPrefixes(params string[] trackingPrefixes)
    {
        List<KeyValuePair<string, object>> data = [];

        foreach (string prefix in trackingPrefixes)
        {
            // Results are concatenated per prefix, so overlapping prefixes such as "a" and "ab"
            // return a shared entry twice. Entries with a null key are dropped, and passing no
            // prefixes gives an empty list.
            List<KeyValuePair<string, object>> ret = [.. cachingProvider.GetByPrefix<object>(prefix).Select(item => new KeyValuePair<string, object>(item.Key, item.Value.Value)).Where(o => o.Key != null)];
            data.AddRange(ret);
        }

        return data;
    }

    public void RemoveByPrefix(string trackingPrefix)
    {
        cachingProvider.RemoveByPrefix(trackingPrefix);
    }

    public bool ExistsByPrefix(string trackingPrefix)
    {
        int count = cachingProvider.GetCount(trackingPrefix);
        return count > 0;
    }

    public bool IsEmpty()
    {
        // An empty prefix matches every key, so this counts all entries.
        return cachingProvider.GetCount(string.Empty) == 0;
    }
}
