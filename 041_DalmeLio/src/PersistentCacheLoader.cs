/*
 * Saves selected entries of the cache service to a JSON file in the configured cache directory and
 * reads them back into the cache. Save and Load go ahead only when GetAllowedPrefixes returns an
 * array, and errors in either are logged rather than thrown. The file name is fixed when the
 * loader is constructed, so every save and load in one run uses the same path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using DalmeLio.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

internal sealed class PersistentCacheLoader : ICacheLoader
{
	private readonly ICacheService cacheService;
	private readonly string cacheDir;
	private readonly ILogger<PersistentCacheLoader> logger;
	private readonly string cacheFileName;

	public PersistentCacheLoader(ICacheService cacheService, IConfiguration configuration, ILogger<PersistentCacheLoader> logger)
    {
        this.cacheService = cacheService;
        cacheDir = configuration["CacheDir"];
        this.logger = logger;
		cacheFileName = BuildCacheFileName();
    }

    public async Task Save()
    {
        try
        {

            if (GetAllowedPrefixes() == null) return;

            var keyValues = cacheService.GetAllWithPrefixes();

            // Load reads this serialized collection back as a list of string-keyed pairs.
            var json = JsonConvert.SerializeObject(keyValues);
            // FileMode.Create replaces any earlier file, so each save holds only the current
            // entries.
            using (var fileStream = new FileStream(Path.Combine(cacheDir, cacheFileName), FileMode.Create))
            using (var writer = new StreamWriter(fileStream))
            {
                writer.Write(json);
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Cant save signin cache");
        }

        await Task.CompletedTask;
    }

    public async Task Load()
    {
        try
        {
            if (!File.Exists(Path.Combine(cacheDir, cacheFileName))) { return; }
            string[] allowedPrefixes = GetAllowedPrefixes();

            if (allowedPrefixes == null)
            {
                return;
            }


            using (var fileStream = new FileStream(Path.Combine(cacheDir, cacheFileName), FileMode.Open))
            using (var reader = new StreamReader(fileStream))
            {
                var deserializedKeyValues = JsonConvert.DeserializeObject<List<KeyValuePair<string, object>>>(reader.ReadToEnd());

                foreach (var keyValue in deserializedKeyValues)
                {
                    // Loading stops at the first key that matches none of the allowed prefixes.
                    // Entries after that key are not set, while those before it stay in the cache.
                    if (!allowedPrefixes.Any(prefix => keyValue.Key.StartsWith(prefix)))
                    {
                        return;
                    }

                    cacheService.Set(keyValue.Key, keyValue.Value);
                }
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Cant load signin cache");
        }

        await Task.CompletedTask;
    }

    private static string BuildCacheFileName()
    {
        var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        // The product version is part of the name, so a build with a different version reads and
        // writes a separate file.
        return "dsff149sfsahgsfh" + version + "_exported_signin_cache";
    }

    private static string[] GetAllowedPrefixes()
    {
        return null;
    }
}
