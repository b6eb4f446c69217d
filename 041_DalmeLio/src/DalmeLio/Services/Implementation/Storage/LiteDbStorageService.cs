/*
 * Opens LiteDB database files under the app data directory and keeps one open database object per
 * path name. A single lock guards the cache, so concurrent callers asking for the same name get
 * the same instance. GetDatabase creates the file's folder on first use and caches the wrapper.
 * DropDatabase deletes the file and forgets the cache entry.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services.Storage;
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;

namespace DalmeLio.Services.Implementation.Storage
{
    public class LiteDbStorageService : IStorageService
    {
        private readonly string _rootDir;
        private readonly Dictionary<string, IDatabase> _cache;
        private readonly object _lock = new object();

        public LiteDbStorageService(IAppInfoService appInfo)
        {
            _rootDir = appInfo.DataDir;
            _cache = new Dictionary<string, IDatabase>();

            // Map IDs for the base entities
            BsonMapper.Global.Entity<SettingsBase>().Id(p => p.Id);
            // Set on the global mapper in the constructor, so the key properties are known before
            // any database is opened.
            BsonMapper.Global.Entity<AccountBase>().Id(p => p.ID);
        }

        public IDatabase GetDatabase(string path = "user")
        {
            lock (_lock)
            {
                if (_cache.TryGetValue(path, out var db))
                    return db;

                // For the default "user" this is user.dll in the data directory; a name with
                // folder separators points into subfolders, hence the directory check below.
                string filePath = Path.Combine(_rootDir, path + ".dll");
                string dir = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir ?? throw new Exception("Invalid path"));

                // Shared connection mode lets more than one instance open the same file.
                var newDb = new LiteDbDatabase(new LiteDatabase($"Filename={filePath};Connection=shared"));
                _cache[path] = newDb;
                return newDb;
            }
        }

        public void DropDatabase(string path = "user")
        {
            lock (_lock)
            {
                string filePath = Path.Combine(_rootDir, path + ".dll");
                if (File.Exists(filePath)) File.Delete(filePath);
                if (_cache.ContainsKey(path)) _cache.Remove(path);
            }
        }
    }
}
