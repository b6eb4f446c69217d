// Part of the local replacement for the cloud storage providers' HTTP APIs (see CloudServer.cs).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CloudStorageServer
{
    /// <summary>
    /// The OpenDrive endpoints OpenDrive.Api and OpenDrive.TransferApi call, under /opendrive:
    /// session login, folder listing and changes, file changes, storage, the four-step upload
    /// (create_file, open_file_upload, upload_file_chunk, close_file_upload) and downloads. A
    /// session comes from /session/login.json with the credentials of a user in CloudServer.Users;
    /// every other call names it. "0" is the top folder.
    /// </summary>
    internal sealed class OpenDriveHandler : IProviderHandler
    {
        private const long MiB = 1024 * 1024;
        private readonly CloudServer _server;
        private readonly ConcurrentDictionary<string, string> _sessions = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, PendingUpload> _uploads = new ConcurrentDictionary<string, PendingUpload>();

        public OpenDriveHandler(CloudServer server, Store store)
        {
            _server = server;
            Store = store;
        }

        public string Prefix => "opendrive";

        public Store Store { get; }

        /// <summary>Makes every session issued so far unknown, as when sessions time out.</summary>
        public void ExpireSessions() => _sessions.Clear();

        public bool Handle(Request r)
        {
            var s = r.Segments.Skip(1).ToArray();
            if (s.Length == 2 && s[0] == "dl" && r.Method == "GET")
                return Download(r, s[1]);
            if (s.Length < 2)
                return false;
            var call = s[0] + "/" + s[1];

            if (call == "session/login.json" && r.Method == "POST")
            {
                var body = r.BodyJson;
                var user = body["username"]?.ToString() ?? string.Empty;
                var password = body["passwd"]?.ToString();
                if (!_server.Users.TryGetValue(user, out var expected) || expected != password)
                {
                    Error(r, 401, "Username or password is wrong.");
                    return true;
                }
                // The session is an unpredictable GUID that stays valid until ExpireSessions
                // clears every session, however long it goes unused; unlike the real service, it
                // never times out by itself.
                var session = Guid.NewGuid().ToString("N");
                _sessions[session] = user;
                r.Json(200, new JObject { { "SessionID", session }, { "UserName", user }, { "IsAccountUser", 1 }, { "UserLevel", "1" } });
                return true;
            }

            // The session: in the path (GET/PUT calls), the JSON body, or the multipart form.
            var multipart = (r.Header("Content-Type") ?? string.Empty).StartsWith("multipart/", StringComparison.OrdinalIgnoreCase);
            var form = multipart ? MultipartPart.Parse(r.Header("Content-Type"), r.Body) : null;
            JObject json = null;
            if (!multipart && r.Method == "POST")
                json = r.BodyJson;
            string Field(string name) => form != null
                ? form.FirstOrDefault(p => p.Disposition("name") == name && p.Disposition("filename") == null) is MultipartPart part ? Encoding.UTF8.GetString(part.Content) : null
                : json?[name]?.ToString();
            var sessionId = r.Q("session_id") ?? Field("session_id") ?? (s.Length >= 3 ? s[2] : null);
            if (sessionId == null || !_sessions.ContainsKey(sessionId))
            {
                Error(r, 401, "Session does not exist or has expired.");
                return true;
            }

            switch (call)
            {
                case "folder/itemslist.json" when r.Method == "GET" && s.Length == 4:
                {
                    var folder = Folder(s[3]);
                    r.Json(200, new JObject
                    {
                        { "DirUpdateTime", Unix(folder.Modified) }, { "Name", folder.Name }, { "FolderID", folder.Id },
                        { "ParentFolderID", folder.Path == "/" ? string.Empty : Store.IdOf(Store.ParentOf(folder.Path)) },
                        { "Folders", new JArray(Store.List(folder.Path).Where(i => i.IsDirectory).Select(FolderJson)) },
                        { "Files", new JArray(Store.List(folder.Path).Where(i => !i.IsDirectory).Select(i => FileJson(r, i))) }
                    });
                    return true;
                }
                case "folder/createfolder.json" when r.Method == "POST":
                {
                    var parent = Folder(Field("folder_sub_parent") ?? Store.RootId);
                    var created = Store.CreateFolder(parent.Path, Field("folder_name"), false);
                    r.Json(200, FolderJson(created));
                    return true;
                }
                case "folder/delete.json" when r.Method == "POST":
                {
                    var folder = Folder(Field("folder_id"));
                    Store.Delete(folder.Path);
                    r.Json(200, new JObject { { "DirUpdateTime", Unix(DateTime.UtcNow) } });
                    return true;
                }
                case "file/trash" when r.Method == "PUT" && s.Length == 4:
                {
                    var file = FileItem(s[3]);
                    Store.Delete(file.Path);
                    r.Json(200, new JObject { { "DirUpdateTime", Unix(DateTime.UtcNow) } });
                    return true;
                }
                case "folder/rename.json" when r.Method == "POST":
                {
                    var folder = Folder(Field("folder_id"));
                    var renamed = Store.Move(folder.Path, Store.ParentOf(folder.Path), Field("folder_name"));
                    r.Json(200, FolderJson(renamed));
                    return true;
                }
                case "file/rename.json" when r.Method == "POST":
                {
                    var file = FileItem(Field("file_id"));
                    var renamed = Store.Move(file.Path, Store.ParentOf(file.Path), Field("new_file_name"));
                    r.Json(200, FileJson(r, renamed));
                    return true;
                }
                case "folder/move_copy.json" when r.Method == "POST":
                {
                    var folder = Folder(Field("folder_id"));
                    var target = Folder(Field("dst_folder_id"));
                    var name = Field("new_folder_name");
                    var result = Field("move") == "true"
                        ? Store.Move(folder.Path, target.Path, string.IsNullOrEmpty(name) ? null : name)
                        : Store.Copy(folder.Path, target.Path, string.IsNullOrEmpty(name) ? null : name, false);
                    r.Json(200, FolderJson(result));
                    return true;
                }
                case "file/move_copy.json" when r.Method == "POST":
                {
                    var file = FileItem(Field("src_file_id"));
                    var target = Folder(Field("dst_folder_id"));
                    var name = Field("new_file_name");
                    name = string.IsNullOrEmpty(name) ? file.Name : name;
                    if (Field("overwrite_if_exists") == "true" && Store.Exists(Store.Combine(target.Path, name)) && Store.Combine(target.Path, name) != file.Path)
                        Store.Delete(Store.Combine(target.Path, name));
                    var move = Field("move") == "true";
                    var result = move ? Store.Move(file.Path, target.Path, name) : Store.Copy(file.Path, target.Path, name, false);
                    var answer = FileJson(r, result);
                    if (!move)
                        answer["NewFileId"] = result.Id;
                    r.Json(200, answer);
                    return true;
                }
                case "users/storage.json" when r.Method == "GET":
                    // The total is Store.QuotaTotal, a value set on the store rather than taken
                    // from an account plan as the real service does; with the default 10 GiB, 10 *
                    // 1024 * 1024 * 1024 / MiB gives 10240.
                    r.Json(200, new JObject
                    {
                        { "UserID", _sessions[sessionId] }, { "TotalStorageSizeMBytes", Store.QuotaTotal / MiB }, { "StorageSizeBytes", Store.UsedBytes() }
                    });
                    return true;
                case "upload/create_file.json" when r.Method == "POST":
                {
                    var folder = Folder(Field("folder_id"));
                    var name = Field("file_name");
                    var path = Store.Combine(folder.Path, name);
                    if (Store.IsDirectory(path))
                        throw new StoreException(409, "A folder with this name exists: " + path);
                    var id = Guid.NewGuid().ToString("N");
                    _uploads[id] = new PendingUpload { Folder = folder.Path, Name = name, TempFile = Path.Combine(Path.GetTempPath(), "opendrive-upload-" + id) };
                    File.WriteAllBytes(_uploads[id].TempFile, Array.Empty<byte>());
                    r.Json(200, new JObject { { "FileId", id }, { "Name", name }, { "Size", "0" }, { "RequireCompression", 0 }, { "RequireHash", 0 }, { "RequireHashOnly", 0 } });
                    return true;
                }
                case "upload/open_file_upload.json" when r.Method == "POST":
                {
                    var upload = Pending(Field("file_id"));
                    r.Json(200, new JObject { { "TempLocation", Path.GetFileName(upload.TempFile) }, { "RequireCompression", false }, { "RequireHash", false }, { "SpeedLimit", 0 } });
                    return true;
                }
                case "upload/upload_file_chunk.json" when r.Method == "POST":
                {
                    var upload = Pending(Field("file_id"));
                    if (Field("temp_location") != Path.GetFileName(upload.TempFile))
                        throw new StoreException(400, "Wrong temp_location.");
                    var data = form?.FirstOrDefault(p => p.Disposition("name") == "file_data")?.Content ?? throw new StoreException(400, "No file_data.");
                    var offset = long.Parse(Field("chunk_offset") ?? "0");
                    lock (upload)
                    {
                        var written = new FileInfo(upload.TempFile).Length;
                        if (offset != written)
                            throw new StoreException(400, $"Expected the chunk at offset {written}.");
                        using (var file = new FileStream(upload.TempFile, FileMode.Append))
                            file.Write(data, 0, data.Length);
                        r.Json(200, new JObject { { "TotalWritten", written + data.Length } });
                    }
                    return true;
                }
                case "upload/close_file_upload.json" when r.Method == "POST":
                {
                    var id = Field("file_id");
                    var upload = Pending(id);
                    var size = long.Parse(Field("file_size") ?? "0");
                    if (new FileInfo(upload.TempFile).Length != size)
                        throw new StoreException(400, "The uploaded size differs from file_size.");
                    StoreItem item;
                    using (var content = File.OpenRead(upload.TempFile))
                        item = Store.WriteFile(upload.Folder, upload.Name, content);
                    File.Delete(upload.TempFile);
                    _uploads.TryRemove(id, out _);
                    r.Json(200, FileJson(r, item));
                    return true;
                }
                case "download/file.json" when r.Method == "GET" && s.Length >= 3:
                    return Download(r, s[s.Length - 1]);
            }
            return false;
        }

        private bool Download(Request r, string id)
        {
            var file = FileItem(id);
            r.File(Store.LocalPath(file.Path), MimeTypes.Of(file.Name));
            return true;
        }

        private StoreItem Folder(string id)
        {
            var item = Store.GetById(id);
            if (!item.IsDirectory)
                throw new StoreException(404, "Folder not found: " + id);
            return item;
        }

        private StoreItem FileItem(string id)
        {
            var item = Store.GetById(id);
            if (item.IsDirectory)
                throw new StoreException(404, "File not found: " + id);
            return item;
        }

        private PendingUpload Pending(string id)
        {
            if (id == null || !_uploads.TryGetValue(id, out var upload))
                throw new StoreException(404, "No upload for file " + id);
            return upload;
        }

        private static void Error(Request r, int status, string message)
        {
            r.Json(status, new JObject { { "error", new JObject { { "code", status }, { "message", message } } } });
        }

        private JObject FolderJson(StoreItem item)
        {
            return new JObject
            {
                { "FolderID", item.Id }, { "Name", item.Name }, { "FolderName", item.Name },
                { "DateCreated", Unix(item.Created) }, { "DateModified", Unix(item.Modified) },
                { "ChildFolders", Store.List(item.Path).Count(i => i.IsDirectory) }, { "Access", 0 }
            };
        }

        private JObject FileJson(Request r, StoreItem item)
        {
            return new JObject
            {
                { "FileId", item.Id }, { "Name", item.Name }, { "Size", item.Size.ToString() },
                { "DateModified", Unix(item.Modified) }, { "Extension", Path.GetExtension(item.Name).TrimStart('.') },
                { "DownloadLink", r.BaseUrl + "/opendrive/dl/" + item.Id }
            };
        }

        private static long Unix(DateTime utc) => new DateTimeOffset(utc.ToUniversalTime()).ToUnixTimeSeconds();

        private sealed class PendingUpload
        {
            public string Folder;
            public string Name;
            public string TempFile;
        }
    }
}
