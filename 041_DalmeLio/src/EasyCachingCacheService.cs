/*
 * Implements ICacheService over an EasyCaching in-memory provider, which the constructor builds
 * through its own private service collection. Every write uses a fixed 30-day expiration. Get
 * returns default(T) for a missing key instead of failing. The prefix-based methods let callers
 * read, count or remove groups of keys that share a leading string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EasyCaching.Core;
using EasyCaching.InMemory;

using DalmeLio.Core.Services;

using Microsoft.Extensions.DependencyInjection;

public sealed class EasyCachingCacheService : ICacheService
{
    private readonly DefaultInMemoryCachingProvider _provider;

    public EasyCachingCacheService()
    {
        // The same provider name registers the in-memory provider and later resolves it, so both
        // calls depend on this one value.
        string providerName = StringTable.Lookup(807474685);

        var services = new ServiceCollection();
        services.AddEasyCaching(options => options.UseInMemory(providerName));

        IEasyCachingProviderFactory factory = services.BuildServiceProvider().GetService<IEasyCachingProviderFactory>();
        // The as cast leaves the field null if the factory returns a different provider type.
        _provider = factory.GetCachingProvider(providerName) as DefaultInMemoryCachingProvider;
    }

    public T GetOrAdd<T>(string key, Func<T> factory)
    {
        // Returns the cached value. If the key is absent, it calls factory and stores the result
        // for 30 days.
        return _provider.Get(key, factory, TimeSpan.FromDays(30)).Value;
    }

    public void Set(string key, object value)
    {
        _provider.Set<object>(key, value, TimeSpan.FromDays(30));
    }

    public void Remove(string key)
    {
        _provider.Remove(key);
    }

    public bool Exists(string key)
    {
        return _provider.Exists(key);
    }

    public void Clear()
    {
        _provider.Flush();
    }

    public List<T> GetAllWithPrefix<T>(string prefix)
    {
        return _provider.GetByPrefix<T>(prefix).Values.Select(value => value.Value).ToList();
    }

    public T Get<T>(string key)
    {
        // The CacheValue wrapper tells a missing entry apart from a stored value.
        CacheValue<T> value = _provider.Get<T>(key);
        if (!value.HasValue)
            return default(T);

        return value.Value;
    }

    public List<KeyValuePair<string, object>> GetAllWithPrefixes(params string[] prefixes)
    {
        var result = new List<KeyValuePair<string, object>>();
        foreach (string prefix in prefixes)
        {
            // Entries with null values are dropped. A key that matches two of the given prefixes
            // is added once for each, and no key is added when no prefixes are passed.
            List<KeyValuePair<string, object>> entries = _provider.GetByPrefix<object>(prefix)
                .Select(entry => new KeyValuePair<string, object>(entry.Key, entry.Value.Value))
                .Where(pair => pair.Value != null)
                .ToList();
            result.AddRange(entries);
        }

        return result;
    }

    public void RemoveByPrefix(string prefix)
    {
        _provider.RemoveByPrefix(prefix);
    }

    public bool ExistsByPrefix(string prefix)
    {
        // Counts the keys that start with the prefix; any count above zero means the prefix
        // exists.
        return _provider.GetCount(prefix) > 0;
    }

    public bool IsEmpty()
    {
        // An empty prefix matches every key, so this is true only when the cache holds nothing.
        return _provider.GetCount(string.Empty) == 0;
    }
}
