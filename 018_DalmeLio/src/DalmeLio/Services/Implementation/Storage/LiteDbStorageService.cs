/*
 * Opens LiteDB database files under the app data folder and keeps one open instance per relative
 * path. A lock guards the cache, so concurrent callers share the same instance. The constructor
 * registers VaultMapping and the ID members of settings and accounts on the global BsonMapper
 * before any database is opened through this service. A staged .update file replaces a database
 * when it is first opened. DropDatabase disposes the cached instance before deleting the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services.Storage;
using LiteDB;

namespace DalmeLio.Services.Implementation.Storage;

public class LiteDbStorageService: IStorageService
{
    private readonly string _rootDir;
    private readonly Dictionary<string, IDatabase> _cache;
    private readonly object _lock;

    public LiteDbStorageService(IAppInfoService appInfo)
    {
        _lock = new object();
        _rootDir = appInfo.DataDir;
        _cache = new Dictionary<string, IDatabase>();

        VaultMapping.Install(BsonMapper.Global);
        BsonMapper.Global.Entity<SettingsBase>().Id(g => g.Id);
        BsonMapper.Global.Entity<AccountBase>().Id(a => a.ID);
    }

    public IDatabase GetDatabase(string path = "user")
    {
        lock (_lock) {
            // Repeated calls with the same path return the same wrapper. Paths may include
            // subfolders, for example backup/user maps to backup/user.db under the data folder.
            if (_cache.TryGetValue(path, out var existing)) {
                return existing;
            }

            var fullPath = Path.Combine(_rootDir, path + ".db");
            var directory = Path.GetDirectoryName(fullPath);

            if (!Directory.Exists(directory)) {
                Directory.CreateDirectory(directory ?? throw new Exception("Not found valid directory path"));
            }

            // A database the settings' import staged beside this one replaces it at this start,
            // without the old database's pending log.
            if (File.Exists(fullPath + ".update")) {
                File.Move(fullPath + ".update", fullPath, true);
                File.Delete(Path.Combine(_rootDir, path + "-log.db"));
            }

            // Direct mode keeps the file open for the lifetime of this LiteDatabase, which is one
            // reason the wrapper is cached rather than reopened.
            var liteDatabase = new LiteDatabase($"Filename={fullPath};Connection=direct");
            var result = new LiteDatabaseWrapper(liteDatabase);

            _cache[path] = result;

            return result;
        }
    }

    public void DropDatabase(string path = "user")
    {
        lock (_lock) {
            var fullPath = Path.Combine(_rootDir, path + ".db");

            // The cached instance is released first so that the file is no longer held open
            // when it is deleted.
            if (_cache.TryGetValue(path, out var existing)) {
                _cache.Remove(path);
                existing.Dispose();
            }

            // A missing file is not an error; only the .db file itself is removed.
            if (File.Exists(fullPath)) {
                File.Delete(fullPath);
            }
        }
    }
}
