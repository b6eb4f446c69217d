// Part of the local replacement for the cloud storage providers' HTTP APIs (see CloudServer.cs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudStorageServer
{
    /// <summary>
    /// The Microsoft Graph drive endpoints OneDrive.Api and OneDrive.TransferApi call, under
    /// /onedrive/v1.0, and the sign-in endpoints under /onedrive/login/{tenant}/oauth2/v2.0.
    /// Items are the files of the store; the drive is one personal drive.
    /// </summary>
    internal sealed class OneDriveHandler : IProviderHandler
    {
        public const string DriveId = "d00000000000stub";
        private const string Provider = "onedrive";

        private readonly CloudServer _server;
        private readonly ConcurrentDictionary<string, string> _copyResults = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, UploadSession> _sessions = new ConcurrentDictionary<string, UploadSession>();
        private readonly ConcurrentDictionary<string, Permission> _permissions = new ConcurrentDictionary<string, Permission>();

        public OneDriveHandler(CloudServer server, Store store)
        {
            _server = server;
            Store = store;
        }

        public string Prefix => Provider;

        public Store Store { get; }

        /// <summary>Items per listing page; longer listings continue under @odata.nextLink.</summary>
        public int PageSize { get; set; } = 200;

        private string ApiUrl(Request r) => r.BaseUrl + "/onedrive/v1.0";

        public bool Handle(Request r)
        {
            var s = r.Segments;
            if (s.Length >= 5 && s[1] == "login" && s[3] == "oauth2")
                return HandleLogin(r, s[s.Length - 1]);
            if (s.Length >= 3 && s[1] == "share" && r.Method == "GET")
                return ServeShare(r, s[2]);
            if (s.Length >= 3 && s[1] == "monitor" && r.Method == "GET")
                return Monitor(r, s[2]);
            if (s.Length >= 3 && s[1] == "upload")
                return UploadToSession(r, s[2]);
            if (s.Length < 3 || s[1] != "v1.0")
                return false;

            if (!_server.IsAuthorized(r.Raw, Provider))
            {
                r.Error(401, "InvalidAuthenticationToken", "Access token is empty, unknown or expired.");
                return true;
            }

            var rest = s.Skip(2).ToArray();
            // /drive
            if (rest.Length == 1 && rest[0] == "drive" && r.Method == "GET")
            {
                r.Json(200, DriveJson());
                return true;
            }
            // /drives/{id}[/root[/children]] and /drives/{id}/items/{item}/children
            if (rest[0] == "drives" && rest.Length >= 2)
            {
                if (rest[1] != DriveId)
                {
                    r.Error(404, "itemNotFound", "Drive not found: " + rest[1]);
                    return true;
                }
                if (rest.Length == 2 && r.Method == "GET")
                {
                    r.Json(200, DriveJson());
                    return true;
                }
                if (rest[2] == "root")
                    return HandleItem(r, "/", rest.Skip(3).ToArray());
                if (rest[2] == "items" && rest.Length >= 4)
                    return HandleItem(r, Store.GetById(rest[3]).Path, rest.Skip(4).ToArray());
                return false;
            }
            if (rest[0] == "special" && rest.Length == 3 && rest[1] == "photos" && rest[2] == "children" && r.Method == "GET")
            {
                var photos = Store.IsDirectory("/Photos") ? Store.List("/Photos") : new List<StoreItem>();
                r.Json(200, new JObject { { "value", new JArray(photos.Select(i => ItemJson(r, i))) } });
                return true;
            }
            if (rest[0] != "drive" || rest.Length < 2)
                return false;

            // /drive/root:/{name}:/content and /drive/root:/{name}:/createUploadSession
            if (rest[1] == "root:" && rest.Length >= 4)
                return HandlePathAddressed(r, "/", rest.Skip(2).ToArray());
            if (rest[1] == "root")
                return HandleItem(r, "/", rest.Skip(2).ToArray());
            if (rest[1] == "items" && rest.Length >= 3)
            {
                // /drive/items/{id}:/{name}:/...
                if (rest[2].EndsWith(":", StringComparison.Ordinal))
                    return HandlePathAddressed(r, Store.GetById(rest[2].TrimEnd(':')).Path, rest.Skip(3).ToArray());
                return HandleItem(r, Store.GetById(rest[2]).Path, rest.Skip(3).ToArray());
            }
            return false;
        }

        private bool HandleLogin(Request r, string endpoint)
        {
            if (endpoint == "authorize" && r.Method == "GET")
            {
                // Stand-in for the sign-in page: straight back to the program with a code.
                var redirect = r.Q("redirect_uri");
                if (string.IsNullOrEmpty(redirect))
                {
                    r.Error(400, "invalid_request", "redirect_uri is missing");
                    return true;
                }
                var separator = redirect.Contains('?') ? "&" : "?";
                r.Redirect(redirect + separator + "code=" + Uri.EscapeDataString("code-" + Guid.NewGuid().ToString("N")) +
                           "&state=" + Uri.EscapeDataString(r.Q("state") ?? string.Empty));
                return true;
            }
            if (endpoint == "token" && r.Method == "POST")
            {
                var form = r.Form;
                form.TryGetValue("grant_type", out var grant);
                // Any non-empty code is accepted and exchanged for new tokens. The Microsoft
                // identity platform redeems only a code it issued for the same client and redirect
                // URI.
                if (grant == "authorization_code" && form.TryGetValue("code", out var code) && !string.IsNullOrEmpty(code))
                {
                    r.Json(200, _server.IssueTokens(Provider));
                    return true;
                }
                if (grant == "refresh_token")
                {
                    form.TryGetValue("refresh_token", out var refresh);
                    var tokens = _server.RefreshTokens(Provider, refresh);
                    if (tokens != null)
                    {
                        r.Json(200, tokens);
                        return true;
                    }
                }
                r.Json(400, new JObject { { "error", "invalid_grant" }, { "error_description", "The code or refresh token is not valid." } });
                return true;
            }
            return false;
        }

        /// <summary>Requests on an item: metadata, children, content, copy, links, permissions, search.</summary>
        private bool HandleItem(Request r, string path, string[] rest)
        {
            if (rest.Length == 0)
            {
                switch (r.Method)
                {
                    case "GET":
                        r.Json(200, ItemJson(r, Store.Get(path)));
                        return true;
                    case "PATCH":
                        return Update(r, path);
                    case "DELETE":
                        Store.Delete(path);
                        r.Empty(204);
                        return true;
                }
                return false;
            }

            var action = rest[0];
            if (action == "children" && rest.Length == 1)
            {
                if (r.Method == "GET")
                    return ListChildren(r, path);
                if (r.Method == "POST")
                {
                    var body = r.BodyJson;
                    if (body["folder"] == null)
                    {
                        r.Error(400, "invalidRequest", "Only folders can be created here.");
                        return true;
                    }
                    // Only "rename" changes the call here, so a "replace" value goes to
                    // CreateFolder the same way as "fail". Graph honours "replace" by replacing
                    // the existing item.
                    var behavior = body["@microsoft.graph.conflictBehavior"]?.ToString() ?? "fail";
                    var created = Store.CreateFolder(path, body["name"]?.ToString(), behavior == "rename");
                    r.Json(201, ItemJson(r, created));
                    return true;
                }
            }
            if (action == "content" && r.Method == "GET")
            {
                var item = Store.Get(path);
                if (item.IsDirectory)
                {
                    r.Error(400, "notSupported", "A folder has no content.");
                    return true;
                }
                // The file bytes are streamed back directly. Graph answers a content request with
                // a 302 redirect to a pre-authenticated download URL.
                r.File(Store.LocalPath(path));
                return true;
            }
            if (action == "copy" && r.Method == "POST")
                return Copy(r, path);
            if (action == "createLink" && r.Method == "POST")
                return CreateLink(r, path);
            if (action == "permissions")
                return Permissions(r, path, rest.Skip(1).ToArray());
            if (action.StartsWith("search(", StringComparison.Ordinal) && r.Method == "GET")
                return Search(r, path, action);
            // Graph returns the item's thumbnail sets here, but this stub always answers 404.
            if (action == "thumbnails")
            {
                r.Error(404, "itemNotFound", "No thumbnails here.");
                return true;
            }
            return false;
        }

        /// <summary>"{folder}:/{name}:/content" (simple upload) and ":/createUploadSession".</summary>
        private bool HandlePathAddressed(Request r, string folder, string[] rest)
        {
            if (rest.Length < 2 || !rest[0].EndsWith(":", StringComparison.Ordinal))
                return false;
            var name = rest[0].TrimEnd(':');
            // Both PUT and POST are taken here, while Graph's simple upload uses PUT. A
            // @microsoft.graph.conflictBehavior query value, which Graph reads on this request, is
            // ignored.
            if (rest[1] == "content" && (r.Method == "PUT" || r.Method == "POST"))
            {
                var item = Store.WriteFile(folder, name, r.Raw.InputStream);
                r.Json(201, ItemJson(r, item));
                return true;
            }
            if (rest[1] == "createUploadSession" && r.Method == "POST")
            {
                var session = new UploadSession
                {
                    Id = Guid.NewGuid().ToString("N"),
                    Folder = folder,
                    Name = name,
                    TempFile = Path.Combine(Path.GetTempPath(), "onedrive-upload-" + Guid.NewGuid().ToString("N"))
                };
                Store.Get(folder);
                File.WriteAllBytes(session.TempFile, Array.Empty<byte>());
                // A session stays here until its last byte arrives or it is deleted. The
                // expirationDateTime that SessionJson reports is never enforced, unlike Graph,
                // which drops expired sessions.
                _sessions[session.Id] = session;
                r.Json(200, SessionJson(r, session));
                return true;
            }
            return false;
        }

        private bool UploadToSession(Request r, string id)
        {
            if (!_sessions.TryGetValue(id, out var session))
            {
                r.Error(404, "itemNotFound", "The upload session does not exist or has expired.");
                return true;
            }
            if (r.Method == "GET")
            {
                r.Json(200, SessionJson(r, session));
                return true;
            }
            if (r.Method == "DELETE")
            {
                _sessions.TryRemove(id, out _);
                File.Delete(session.TempFile);
                r.Empty(204);
                return true;
            }
            if (r.Method != "PUT" && r.Method != "POST")
                return false;

            // Content-Range: bytes {first}-{last}/{total}
            var range = r.Header("Content-Range") ?? string.Empty;
            long first, last, total;
            try
            {
                var spec = range.Substring(range.IndexOf(' ') + 1);
                var slash = spec.IndexOf('/');
                var dash = spec.IndexOf('-');
                first = long.Parse(spec.Substring(0, dash));
                last = long.Parse(spec.Substring(dash + 1, slash - dash - 1));
                total = long.Parse(spec.Substring(slash + 1));
            }
            catch (Exception)
            {
                r.Error(400, "invalidRange", "Content-Range is missing or malformed: " + range);
                return true;
            }

            lock (session)
            {
                var received = new FileInfo(session.TempFile).Length;
                if (first != received)
                {
                    r.Error(416, "invalidRange", $"Expected the range to start at {received}.");
                    return true;
                }
                var body = r.Body;
                if (body.Length != last - first + 1)
                {
                    r.Error(400, "invalidRange", "The body length does not match Content-Range.");
                    return true;
                }
                using (var file = new FileStream(session.TempFile, FileMode.Append))
                {
                    file.Write(body, 0, body.Length);
                }
                session.Total = total;
                received += body.Length;
                if (received < total)
                {
                    r.Json(202, SessionJson(r, session));
                    return true;
                }

                StoreItem item;
                using (var content = File.OpenRead(session.TempFile))
                {
                    item = Store.WriteFile(session.Folder, session.Name, content);
                }
                File.Delete(session.TempFile);
                _sessions.TryRemove(id, out _);
                r.Json(201, ItemJson(r, item));
                return true;
            }
        }

        private bool ListChildren(Request r, string path)
        {
            var all = Store.List(path);
            // The $skiptoken is a plain item offset. For example, with PageSize 200 and 450
            // children, the pages start at 0, 200 and 400, and the last page has no nextLink.
            // Graph's skip tokens are opaque strings.
            var skip = int.TryParse(r.Q("$skiptoken"), out var token) ? token : 0;
            var page = all.Skip(skip).Take(PageSize).ToList();
            var json = new JObject { { "value", new JArray(page.Select(i => ItemJson(r, i))) } };
            if (skip + page.Count < all.Count)
            {
                var query = string.Join("&", r.Query.Where(q => q.Key != "$skiptoken").Select(q => q.Key + "=" + Uri.EscapeDataString(q.Value)));
                json["@odata.nextLink"] = r.BaseUrl + r.RawPath + "?" + (query.Length > 0 ? query + "&" : string.Empty) + "$skiptoken=" + (skip + page.Count);
            }
            r.Json(200, json);
            return true;
        }

        /// <summary>PATCH: a new name and/or a new parent (parentReference.id).</summary>
        private bool Update(Request r, string path)
        {
            var body = r.BodyJson;
            var name = body["name"]?.ToString();
            var parentId = body["parentReference"]?["id"]?.ToString();
            var parent = parentId != null ? Store.GetById(parentId).Path : Store.ParentOf(path);
            var item = Store.Move(path, parent, string.IsNullOrEmpty(name) ? null : name);
            r.Json(200, ItemJson(r, item));
            return true;
        }


        /// <summary>
        /// POST copy: done at once; the answer is 202 with the monitor URL, which reports it completed.
        /// </summary>
        private bool Copy(Request r, string path)
        {
            var body = r.BodyJson;
            var parentId = body["parentReference"]?["id"]?.ToString();
            var parent = parentId != null ? Store.GetById(parentId).Path : Store.ParentOf(path);
            var name = body["name"]?.ToString();
            // The store copy is finished before the 202 goes out. Graph runs the copy in the
            // background, so its monitor can report "inProgress" before "completed".
            var copy = Store.Copy(path, parent, string.IsNullOrEmpty(name) ? null : name, false);
            var operation = Guid.NewGuid().ToString("N");
            _copyResults[operation] = copy.Id;
            r.Response.AddHeader("Location", r.BaseUrl + "/onedrive/monitor/" + operation);
            r.Empty(202);
            return true;
        }

        private bool Monitor(Request r, string operation)
        {
            if (!_copyResults.TryGetValue(operation, out var resourceId))
            {
                r.Error(404, "itemNotFound", "No such operation.");
                return true;
            }
            r.Json(200, new JObject { { "status", "completed" }, { "resourceId", resourceId }, { "percentageComplete", 100 } });
            return true;
        }

        /// <summary>An anonymous link: reading it downloads the file (a folder link lists nothing).</summary>
        private bool CreateLink(Request r, string path)
        {
            var item = Store.Get(path);
            var body = r.BodyJson;
            // Graph requires "type" in a createLink body and rejects a request without it. Here a
            // missing type means "view" and a missing scope means "anonymous".
            var type = body["type"]?.ToString() ?? "view";
            var scope = body["scope"]?.ToString() ?? "anonymous";
            var existing = _permissions.Values.FirstOrDefault(p => p.ItemId == item.Id && p.Type == type && p.Scope == scope);
            var permission = existing ?? new Permission { Id = Guid.NewGuid().ToString("N"), ItemId = item.Id, Type = type, Scope = scope, Token = Guid.NewGuid().ToString("N") };
            _permissions[permission.Id] = permission;
            r.Json(existing == null ? 201 : 200, PermissionJson(r, permission));
            return true;
        }

        private bool Permissions(Request r, string path, string[] rest)
        {
            var item = Store.Get(path);
            if (rest.Length == 0 && r.Method == "GET")
            {
                r.Json(200, new JObject { { "value", new JArray(_permissions.Values.Where(p => p.ItemId == item.Id).Select(p => PermissionJson(r, p))) } });
                return true;
            }
            if (rest.Length == 1 && r.Method == "DELETE")
            {
                if (!_permissions.TryGetValue(rest[0], out var permission) || permission.ItemId != item.Id)
                {
                    r.Error(404, "itemNotFound", "No such permission.");
                    return true;
                }
                _permissions.TryRemove(rest[0], out _);
                r.Empty(204);
                return true;
            }
            return false;
        }

        private bool ServeShare(Request r, string token)
        {
            var permission = _permissions.Values.FirstOrDefault(p => p.Token == token);
            var path = permission == null ? null : Store.PathOf(permission.ItemId);
            if (path == null || Store.IsDirectory(path))
            {
                r.Error(404, "itemNotFound", "The link does not lead to a file.");
                return true;
            }
            r.File(Store.LocalPath(path));
            return true;
        }

        /// <summary>search(q='text'): items below the folder whose name contains the text.</summary>
        private bool Search(Request r, string path, string segment)
        {
            // Only item names are matched here. Graph's search also matches file content and other
            // metadata.
            var inner = segment.Substring("search(".Length).TrimEnd(')');
            var q = inner.StartsWith("q=", StringComparison.Ordinal) ? inner.Substring(2) : inner;
            q = q.Trim('\'').Replace("''", "'");
            var found = Store.Walk(path).Where(i => i.Name.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0);
            r.Json(200, new JObject { { "value", new JArray(found.Select(i => ItemJson(r, i))) } });
            return true;
        }

        private JObject DriveJson()
        {
            var used = Store.UsedBytes();
            return new JObject
            {
                { "id", DriveId },
                { "driveType", "personal" },
                { "owner", new JObject { { "user", new JObject { { "displayName", "Local user" } } } } },
                { "quota", new JObject { { "total", Store.QuotaTotal }, { "used", used }, { "remaining", Math.Max(0, Store.QuotaTotal - used) }, { "deleted", 0 }, { "state", "normal" } } }
            };
        }

        private JObject ItemJson(Request r, StoreItem item)
        {
            var json = new JObject
            {
                { "id", item.Id },
                { "name", item.Path == "/" ? "root" : item.Name },
                { "size", item.IsDirectory ? 0 : item.Size },
                { "createdDateTime", Request.Iso(item.Created) },
                { "lastModifiedDateTime", Request.Iso(item.Modified) },
                { "webUrl", r.BaseUrl + "/onedrive/web" + item.Path }
            };
            if (item.Path == "/")
            {
                json["root"] = new JObject();
                json["parentReference"] = new JObject { { "driveId", DriveId }, { "driveType", "personal" } };
            }
            else
            {
                var parent = Store.ParentOf(item.Path);
                json["parentReference"] = new JObject
                {
                    { "driveId", DriveId },
                    { "driveType", "personal" },
                    { "id", Store.IdOf(parent) },
                    { "path", "/drive/root:" + (parent == "/" ? string.Empty : parent) }
                };
            }
            if (item.IsDirectory)
                json["folder"] = new JObject { { "childCount", item.ChildCount } };
            else
                json["file"] = new JObject { { "mimeType", MimeTypes.Of(item.Name) } };
            return json;
        }

        private JObject SessionJson(Request r, UploadSession session)
        {
            var received = File.Exists(session.TempFile) ? new FileInfo(session.TempFile).Length : 0;
            return new JObject
            {
                { "uploadUrl", r.BaseUrl + "/onedrive/upload/" + session.Id },
                { "expirationDateTime", Request.Iso(DateTime.UtcNow.AddDays(1)) },
                { "nextExpectedRanges", new JArray(received + "-" + (session.Total > 0 ? (session.Total - 1).ToString() : string.Empty)) }
            };
        }

        private JObject PermissionJson(Request r, Permission p)
        {
            return new JObject
            {
                { "id", p.Id },
                { "roles", new JArray(p.Type == "edit" ? "write" : "read") },
                { "link", new JObject { { "type", p.Type }, { "scope", p.Scope }, { "webUrl", r.BaseUrl + "/onedrive/share/" + p.Token } } }
            };
        }

        private sealed class UploadSession
        {
            public string Id;
            public string Folder;
            public string Name;
            public string TempFile;
            public long Total;
        }

        private sealed class Permission
        {
            public string Id;
            public string ItemId;
            public string Type;
            public string Scope;
            public string Token;
        }
    }

    internal static class MimeTypes
    {
        private static readonly Dictionary<string, string> Known = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".txt", "text/plain" }, { ".json", "application/json" }, { ".png", "image/png" }, { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" }, { ".pdf", "application/pdf" }, { ".zip", "application/zip" },
            { ".html", "text/html" }, { ".mp4", "video/mp4" }, { ".mp3", "audio/mpeg" }
        };

        public static string Of(string name)
        {
            return Known.TryGetValue(Path.GetExtension(name ?? string.Empty), out var type) ? type : "application/octet-stream";
        }
    }
}
