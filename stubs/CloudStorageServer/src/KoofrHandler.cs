// Part of the local replacement for the cloud storage providers' HTTP APIs (see CloudServer.cs).
using System;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudStorageServer
{
    /// <summary>
    /// The Koofr endpoints Koofr.Api and Koofr.TransferApi call, under /koofr: /api/v2/mounts...
    /// and /content/api/v2/mounts/{id}/files/get|put. Every request needs the Basic credentials of
    /// a user in CloudServer.Users. There is one mount, the primary one, holding the store's files.
    /// </summary>
    internal sealed class KoofrHandler : IProviderHandler
    {
        public const string MountId = "mount-primary";
        private const long MiB = 1024 * 1024;

        private readonly CloudServer _server;
        private readonly ConcurrentDictionary<string, string> _links = new ConcurrentDictionary<string, string>();

        public KoofrHandler(CloudServer server, Store store)
        {
            _server = server;
            Store = store;
        }

        public string Prefix => "koofr";

        public Store Store { get; }

        public bool Handle(Request r)
        {
            var s = r.Segments.Skip(1).ToArray();
            if (s.Length == 2 && s[0] == "links" && r.Method == "GET")
                return ServeLink(r, s[1]);

            if (!_server.IsBasicAuthorized(r.Raw))
            {
                r.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Koofr\"");
                r.Error(401, "Unauthorized", "The user name or password is wrong.");
                return true;
            }

            var content = s.Length > 0 && s[0] == "content";
            if (content)
                s = s.Skip(1).ToArray();
            if (s.Length < 3 || s[0] != "api" || s[1] != "v2" || s[2] != "mounts")
                return false;
            if (s.Length == 3 && r.Method == "GET" && !content)
            {
                r.Json(200, new JObject { { "mounts", new JArray(MountJson()) } });
                return true;
            }
            if (s[3] != MountId)
            {
                r.Error(404, "NotFound", "Mount not found: " + s[3]);
                return true;
            }
            if (s.Length == 4 && r.Method == "GET" && !content)
            {
                r.Json(200, MountJson());
                return true;
            }
            if (s.Length == 5 && s[4] == "links" && r.Method == "POST" && !content)
                return CreateLink(r);
            if (s.Length != 6 || s[4] != "files")
                return false;

            var path = Store.Normalize(r.Q("path") ?? "/");
            switch (content ? "content/" + s[5] : s[5])
            {
                case "list" when r.Method == "GET":
                    r.Json(200, new JObject { { "files", new JArray(Store.List(path).Select(FileJson)) } });
                    return true;
                case "info" when r.Method == "GET":
                    r.Json(200, FileJson(Store.Get(path)));
                    return true;
                case "folder" when r.Method == "POST":
                    Store.CreateFolder(path, r.BodyJson["name"]?.ToString(), false);
                    r.Empty(201);
                    return true;
                case "remove" when r.Method == "DELETE":
                    Store.Delete(path);
                    r.Empty(200);
                    return true;
                case "move" when r.Method == "PUT":
                case "copy" when r.Method == "PUT":
                {
                    var body = r.BodyJson;
                    if ((body["toMountId"]?.ToString() ?? MountId) != MountId)
                    {
                        r.Error(404, "NotFound", "Mount not found.");
                        return true;
                    }
                    var to = Store.Normalize(body["toPath"]?.ToString());
                    if (s[5] == "move")
                        Store.Move(path, Store.ParentOf(to), Store.NameOf(to));
                    else
                        Store.Copy(path, Store.ParentOf(to), Store.NameOf(to), false);
                    r.Empty(200);
                    return true;
                }
                case "content/get" when r.Method == "GET":
                    if (Store.IsDirectory(path))
                    {
                        r.Error(400, "NotAFile", "A folder has no content.");
                        return true;
                    }
                    Store.Get(path);
                    r.File(Store.LocalPath(path), MimeTypes.Of(path));
                    return true;
                case "content/put" when r.Method == "POST":
                    return Put(r, path);
            }
            return false;
        }

        /// <summary>
        /// Multipart upload of one file into the folder "path" under "filename" (or the part's
        /// file name); without overwrite=true an existing name gets a free variant.
        /// </summary>
        private bool Put(Request r, string folder)
        {
            var part = MultipartPart.Parse(r.Header("Content-Type"), r.Body).FirstOrDefault(p => p.Disposition("filename") != null)
                       ?? throw new StoreException(400, "The upload has no file part.");
            var name = r.Q("filename") ?? part.Disposition("filename");
            if (r.Q("overwrite") != "true")
                name = Store.FreeName(folder, name);
            var item = Store.WriteFile(folder, name, part.Content);
            r.Json(200, FileJson(item));
            return true;
        }

        private bool CreateLink(Request r)
        {
            var path = Store.Normalize(r.BodyJson["path"]?.ToString());
            var item = Store.Get(path);
            var token = _links.FirstOrDefault(l => l.Value == item.Id).Key ?? Guid.NewGuid().ToString("N");
            _links[token] = item.Id;
            var url = r.BaseUrl + "/koofr/links/" + token;
            r.Json(201, new JObject { { "id", token }, { "name", item.Name }, { "path", path }, { "counter", 0 }, { "url", url }, { "shortUrl", url } });
            return true;
        }

        private bool ServeLink(Request r, string token)
        {
            var path = _links.TryGetValue(token, out var id) ? Store.PathOf(id) : null;
            if (path == null || Store.IsDirectory(path))
            {
                r.Error(404, "NotFound", "The link does not lead to a file.");
                return true;
            }
            r.File(Store.LocalPath(path), MimeTypes.Of(path));
            return true;
        }

        private JObject MountJson()
        {
            var total = Store.QuotaTotal / MiB;
            var used = (Store.UsedBytes() + MiB - 1) / MiB;
            return new JObject
            {
                { "id", MountId }, { "name", "Koofr" }, { "type", "device" }, { "origin", "hosted" },
                { "online", true }, { "isPrimary", true }, { "spaceTotal", total }, { "spaceUsed", used }
            };
        }

        private static JObject FileJson(StoreItem item)
        {
            return new JObject
            {
                { "name", item.Name },
                { "type", item.IsDirectory ? "dir" : "file" },
                { "modified", new DateTimeOffset(item.Modified).ToUnixTimeMilliseconds() },
                { "size", item.IsDirectory ? 0 : item.Size },
                { "contentType", item.IsDirectory ? string.Empty : MimeTypes.Of(item.Name) }
            };
        }
    }
}
