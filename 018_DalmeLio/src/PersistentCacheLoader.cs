using System.Text;
using Newtonsoft.Json;

internal sealed class PersistentCacheLoader : ICacheLoader
{
    private readonly ICacheService _cacheService;
    private readonly string _cacheDir;
    private readonly ILogger<PersistentCacheLoader> _logger;
    private readonly string cacheFileName;

    public PersistentCacheLoader(ICacheService cacheService, IConfiguration configuration, ILogger<PersistentCacheLoader> logger)
    {
        _cacheService = cacheService;
        _cacheDir = configuration["EasyCache:CacheDir"];
        _logger = logger;
        cacheFileName = GetCacheFileName();
    }

    public async Task Save()
    {
#if !DEBUG
            try
            {
                var cacheKeysToIncludeOnBegin = GetNamespacesToRestore();
                if (cacheKeysToIncludeOnBegin == null)
                    return;

                var items = _cacheService.GetAllWithPrefixes();

                var json = JsonConvert.SerializeObject(items);
                using var ms = new MemoryStream(Encoding.UTF8.GetBytes(json));

                using var file = new FileStream(Path.Combine(_cacheDir, cacheFileName), FileMode.Create);
                ms.WriteTo(file);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while saving cache");
            }
#endif
        await Task.CompletedTask;
    }

    public async Task Load()
    {
#if !DEBUG
            if (File.Exists(Path.Combine(_cacheDir, cacheFileName)))
            {
                var cacheKeysToIncludeOnBegin = GetNamespacesToRestore();
                if (cacheKeysToIncludeOnBegin == null)
                    return;
                try
                {
                    using var file = new FileStream(Path.Combine(_cacheDir, cacheFileName), FileMode.Open);

                    using var reader = new StreamReader(file);
                    var allCacheItems = JsonConvert.DeserializeObject<List<KeyValuePair<string, object>>>(reader.ReadToEnd());

                    foreach (var item in allCacheItems)
                    {
                        if (!cacheKeysToIncludeOnBegin.Any(key => item.Key.StartsWith(key)))
                            return;
                        _cacheService.Set(item.Key, item.Value);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error while loading cache");
                }
            }
#endif
        await Task.CompletedTask;
    }

    private static string GetCacheFileName()
    {
        var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
        var versionString = versionInfo.ProductVersion;
        return $"__easyCache.v_{versionString}.dat.bin";
    }

    private static string[] GetNamespacesToRestore()
    {
        return null;
    }
}
