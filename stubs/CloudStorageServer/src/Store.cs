// Part of the local replacement for the cloud storage providers' HTTP APIs (see CloudServer.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace CloudStorageServer
{
    /// <summary>
    /// The files of one provider's replacement: a local folder, plus stable item IDs for the
    /// APIs that address items by ID. An item's ID is given the first time it is seen and follows
    /// the item through renames and moves; the ID table is kept in ".ids.json" beside the files,
    /// so a restarted server answers with the same IDs. Paths are "/"-separated and relative to
    /// the folder ("/" is the top).
    /// </summary>
    public class Store
    {
        private const string IdFileName = ".ids.json";
        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _pathById = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> _idByPath = new Dictionary<string, string>(StringComparer.Ordinal);
        private long _nextId;

        public Store(string folder, string rootId)
        {
            Folder = Path.GetFullPath(folder);
            RootId = rootId;
            Directory.CreateDirectory(Folder);
            Load();
        }

        /// <summary>The local folder holding the files.</summary>
        public string Folder { get; }

        /// <summary>The ID the provider's API gives its top folder.</summary>
        public string RootId { get; }

        /// <summary>Quota the replacement reports, in bytes.</summary>
        public long QuotaTotal { get; set; } = 10L * 1024 * 1024 * 1024;

        /// <summary>"/a/b" from "a/b", "/a/b/", "\a\b" and the like; "/" for the top.</summary>
        public static string Normalize(string path)
        {
            var parts = (path ?? string.Empty).Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Any(p => p == ".." || p == "."))
                throw new StoreException(400, "Invalid path: " + path);
            return "/" + string.Join("/", parts);
        }

        public static string ParentOf(string path)
        {
            path = Normalize(path);
            var index = path.LastIndexOf('/');
            return index <= 0 ? "/" : path.Substring(0, index);
        }

        public static string NameOf(string path)
        {
            path = Normalize(path);
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        public static string Combine(string folder, string name)
        {
            if (string.IsNullOrEmpty(name) || name.Contains('/') || name.Contains('\\') || name == "." || name == "..")
                throw new StoreException(400, "Invalid name: " + name);
            return Normalize(Normalize(folder).TrimEnd('/') + "/" + name);
        }

        public string LocalPath(string path)
        {
            path = Normalize(path);
            return path == "/" ? Folder : Path.Combine(Folder, path.Substring(1).Replace('/', Path.DirectorySeparatorChar));
        }

        public bool Exists(string path)
        {
            var local = LocalPath(path);
            return Directory.Exists(local) || File.Exists(local);
        }

        public bool IsDirectory(string path) => Directory.Exists(LocalPath(path));

        /// <summary>The item at the path; throws a 404 StoreException when nothing is there.</summary>
        public StoreItem Get(string path)
        {
            path = Normalize(path);
            var local = LocalPath(path);
            if (Directory.Exists(local))
            {
                var info = new DirectoryInfo(local);
                return new StoreItem
                {
                    Path = path, Name = path == "/" ? string.Empty : info.Name, IsDirectory = true, Id = IdOf(path),
                    Created = info.CreationTimeUtc, Modified = info.LastWriteTimeUtc,
                    ChildCount = info.EnumerateFileSystemInfos().Count(i => i.Name != IdFileName)
                };
            }
            if (File.Exists(local))
            {
                var info = new FileInfo(local);
                return new StoreItem
                {
                    Path = path, Name = info.Name, IsDirectory = false, Id = IdOf(path), Size = info.Length,
                    Created = info.CreationTimeUtc, Modified = info.LastWriteTimeUtc
                };
            }
            throw new StoreException(404, "Item not found: " + path);
        }

        /// <summary>The item with the ID, or a 404 StoreException.</summary>
        public StoreItem GetById(string id)
        {
            var path = PathOf(id);
            if (path == null)
                throw new StoreException(404, "Item not found: " + id);
            return Get(path);
        }

        /// <summary>Path of the item with the ID; null when no such item exists (any more).</summary>
        public string PathOf(string id)
        {
            if (id == RootId)
                return "/";
            lock (_lock)
            {
                if (id != null && _pathById.TryGetValue(id, out var path) && Exists(path))
                    return path;
            }
            return null;
        }

        public string IdOf(string path)
        {
            path = Normalize(path);
            if (path == "/")
                return RootId;
            lock (_lock)
            {
                if (_idByPath.TryGetValue(path, out var id))
                    return id;
                id = (++_nextId).ToString("D6") + "!" + Guid.NewGuid().ToString("N").Substring(0, 8);
                _idByPath[path] = id;
                _pathById[id] = path;
                Save();
                return id;
            }
        }

        /// <summary>Folders first, then files, each by name.</summary>
        public List<StoreItem> List(string folder)
        {
            folder = Normalize(folder);
            var local = LocalPath(folder);
            if (!Directory.Exists(local))
                throw new StoreException(404, "Folder not found: " + folder);
            var info = new DirectoryInfo(local);
            return info.EnumerateDirectories().OrderBy(d => d.Name, StringComparer.Ordinal).Select(d => Get(Combine(folder, d.Name)))
                .Concat(info.EnumerateFiles().Where(f => f.Name != IdFileName).OrderBy(f => f.Name, StringComparer.Ordinal).Select(f => Get(Combine(folder, f.Name))))
                .ToList();
        }

        /// <summary>Every item below the folder, depth first.</summary>
        public IEnumerable<StoreItem> Walk(string folder)
        {
            foreach (var item in List(folder))
            {
                yield return item;
                if (item.IsDirectory)
                {
                    foreach (var child in Walk(item.Path))
                        yield return child;
                }
            }
        }

        public long UsedBytes()
        {
            return new DirectoryInfo(Folder).EnumerateFiles("*", SearchOption.AllDirectories).Where(f => f.Name != IdFileName).Sum(f => f.Length);
        }

        /// <summary>A name not yet used in the folder: "a.txt", then "a 1.txt", "a 2.txt", ...</summary>
        public string FreeName(string folder, string name)
        {
            if (!Exists(Combine(folder, name)))
                return name;
            var stem = System.IO.Path.GetFileNameWithoutExtension(name);
            var extension = System.IO.Path.GetExtension(name);
            for (var i = 1; ; i++)
            {
                var candidate = stem + " " + i + extension;
                if (!Exists(Combine(folder, candidate)))
                    return candidate;
            }
        }

        public StoreItem CreateFolder(string parent, string name, bool renameOnConflict)
        {
            RequireFolder(parent);
            if (renameOnConflict)
                name = FreeName(parent, name);
            var path = Combine(parent, name);
            if (Exists(path))
                throw new StoreException(409, "An item with this name already exists: " + path);
            Directory.CreateDirectory(LocalPath(path));
            return Get(path);
        }

        /// <summary>Writes the content as the file name in the folder, replacing a file of that name.</summary>
        public StoreItem WriteFile(string parent, string name, Stream content)
        {
            RequireFolder(parent);
            var path = Combine(parent, name);
            if (IsDirectory(path))
                throw new StoreException(409, "A folder with this name already exists: " + path);
            using (var file = File.Create(LocalPath(path)))
            {
                content.CopyTo(file);
            }
            return Get(path);
        }

        public StoreItem WriteFile(string parent, string name, byte[] content)
        {
            using (var stream = new MemoryStream(content, false))
            {
                return WriteFile(parent, name, stream);
            }
        }

        /// <summary>Moves (and renames) the item; its ID and its children's IDs go with it.</summary>
        public StoreItem Move(string path, string newParent, string newName)
        {
            path = Normalize(path);
            if (path == "/")
                throw new StoreException(400, "The top folder cannot be moved.");
            var item = Get(path);
            RequireFolder(newParent);
            var target = Combine(newParent, newName ?? item.Name);
            if (target == path)
                return item;
            if (item.IsDirectory && (target + "/").StartsWith(path + "/", StringComparison.Ordinal))
                throw new StoreException(400, "A folder cannot be moved into itself.");
            if (Exists(target))
                throw new StoreException(409, "An item with this name already exists: " + target);
            if (item.IsDirectory)
                Directory.Move(LocalPath(path), LocalPath(target));
            else
                File.Move(LocalPath(path), LocalPath(target));

            lock (_lock)
            {
                foreach (var pair in _idByPath.Where(p => p.Key == path || p.Key.StartsWith(path + "/", StringComparison.Ordinal)).ToList())
                {
                    var moved = target + pair.Key.Substring(path.Length);
                    _idByPath.Remove(pair.Key);
                    _idByPath[moved] = pair.Value;
                    _pathById[pair.Value] = moved;
                }
                Save();
            }
            return Get(target);
        }

        /// <summary>Copies the item (a folder with its content); the copy gets new IDs.</summary>
        public StoreItem Copy(string path, string newParent, string newName, bool renameOnConflict)
        {
            var item = Get(path);
            RequireFolder(newParent);
            var name = newName ?? item.Name;
            if (renameOnConflict)
                name = FreeName(newParent, name);
            var target = Combine(newParent, name);
            if (item.IsDirectory && (target + "/").StartsWith(item.Path + "/", StringComparison.Ordinal))
                throw new StoreException(400, "A folder cannot be copied into itself.");
            if (Exists(target))
                throw new StoreException(409, "An item with this name already exists: " + target);
            if (item.IsDirectory)
                CopyDirectory(LocalPath(item.Path), LocalPath(target));
            else
                File.Copy(LocalPath(item.Path), LocalPath(target));
            return Get(target);
        }

        public void Delete(string path)
        {
            path = Normalize(path);
            if (path == "/")
                throw new StoreException(400, "The top folder cannot be removed.");
            var item = Get(path);
            if (item.IsDirectory)
                Directory.Delete(LocalPath(path), true);
            else
                File.Delete(LocalPath(path));
            lock (_lock)
            {
                foreach (var pair in _idByPath.Where(p => p.Key == path || p.Key.StartsWith(path + "/", StringComparison.Ordinal)).ToList())
                {
                    _idByPath.Remove(pair.Key);
                    _pathById.Remove(pair.Value);
                }
                Save();
            }
        }

        private void RequireFolder(string path)
        {
            if (!IsDirectory(path))
                throw new StoreException(404, "Folder not found: " + Normalize(path));
        }

        private static void CopyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
            {
                if (System.IO.Path.GetFileName(file) != IdFileName)
                    File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)));
            }
            foreach (var directory in Directory.GetDirectories(source))
                CopyDirectory(directory, System.IO.Path.Combine(target, System.IO.Path.GetFileName(directory)));
        }

        private void Load()
        {
            var file = System.IO.Path.Combine(Folder, IdFileName);
            if (!File.Exists(file))
                return;
            var saved = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>();
            foreach (var pair in saved)
            {
                _pathById[pair.Key] = pair.Value;
                _idByPath[pair.Value] = pair.Key;
                if (long.TryParse(pair.Key.Split('!')[0], out var number))
                    _nextId = Math.Max(_nextId, number);
            }
        }

        private void Save()
        {
            File.WriteAllText(System.IO.Path.Combine(Folder, IdFileName), JsonConvert.SerializeObject(_pathById));
        }
    }

    public class StoreItem
    {
        public string Id { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }
        public bool IsDirectory { get; set; }
        public long Size { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public int ChildCount { get; set; }
    }

    /// <summary>A refusal of the store, with the HTTP status the APIs answer it with.</summary>
    public class StoreException : Exception
    {
        public StoreException(int status, string message) : base(message)
        {
            Status = status;
        }

        public int Status { get; }
    }
}
