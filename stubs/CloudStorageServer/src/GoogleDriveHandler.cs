// Part of the local replacement for the cloud storage providers' HTTP APIs (see CloudServer.cs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace CloudStorageServer
{
    /// <summary>
    /// The Google Drive v3 endpoints GoogleDrive.Api and GoogleDrive.TransferApi call, under
    /// /gdrive: sign-in (/o/oauth2/v2/auth, /token), /drive/v3/about, /drive/v3/files (queries,
    /// metadata, content, copy, update, delete, permissions) and /upload/drive/v3/files
    /// (multipart and resumable uploads). "root" is the top folder. The queries understood are the
    /// ones the Api sends: "'id' in parents", "trashed = …", "fullText contains '…'",
    /// "not mimeType = '…'", "sharedWithMe = true" and "starred = true" (nothing is shared or
    /// starred here, nothing is in the trash).
    /// </summary>
    internal sealed class GoogleDriveHandler : IProviderHandler
    {
        public const string FolderMimeType = "application/vnd.google-apps.folder";
        private const string Provider = "gdrive";

        private readonly CloudServer _server;
        private readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();
        private readonly ConcurrentDictionary<string, List<JObject>> _permissions = new ConcurrentDictionary<string, List<JObject>>();

        public GoogleDriveHandler(CloudServer server, Store store)
        {
            _server = server;
            Store = store;
        }

        public string Prefix => Provider;

        public Store Store { get; }

        /// <summary>Files per listing page; longer listings continue with nextPageToken.</summary>
        public int PageSize { get; set; } = 100;

        public bool Handle(Request r)
        {
            var s = r.Segments.Skip(1).ToArray();
            if (s.Length == 4 && s[0] == "o" && s[1] == "oauth2" && s[3] == "auth" && r.Method == "GET")
            {
                var redirect = r.Q("redirect_uri");
                if (string.IsNullOrEmpty(redirect))
                {
                    r.Error(400, "invalid_request", "redirect_uri is missing");
                    return true;
                }
                var separator = redirect.Contains('?') ? "&" : "?";
                // Redirects straight back with a fresh random code and the given state, without
                // the consent page Google shows and without checking client_id or the redirect URI
                // against a registered client.
                r.Redirect(redirect + separator + "code=" + Guid.NewGuid().ToString("N") + "&state=" + Uri.EscapeDataString(r.Q("state") ?? string.Empty));
                return true;
            }
            if (s.Length == 1 && s[0] == "token" && r.Method == "POST")
            {
                var form = r.Form;
                form.TryGetValue("grant_type", out var grant);
                JObject tokens = null;
                // Any non-empty code is exchanged for tokens here, whereas Google accepts only a
                // code it issued for that client and redirect URI.
                if (grant == "authorization_code" && form.TryGetValue("code", out var code) && !string.IsNullOrEmpty(code))
                    tokens = _server.IssueTokens(Provider);
                else if (grant == "refresh_token" && form.TryGetValue("refresh_token", out var refresh))
                    tokens = _server.RefreshTokens(Provider, refresh);
                if (tokens == null)
                    r.Json(400, new JObject { { "error", "invalid_grant" }, { "error_description", "Bad code or refresh token." } });
                else
                    r.Json(200, tokens);
                return true;
            }
            // The web view link of a file anyone may read shows its content.
            if (s.Length == 2 && s[0] == "view" && r.Method == "GET")
            {
                var shared = Store.GetById(s[1]);
                if (shared.IsDirectory || !_permissions.TryGetValue(shared.Id, out var granted) || !granted.Any(p => p["type"]?.ToString() == "anyone"))
                {
                    r.Json(403, new JObject { { "error", new JObject { { "code", 403 }, { "message", "The file is not shared with anyone who has the link." } } } });
                    return true;
                }
                // Google's webViewLink opens an HTML viewer page, but this stub serves the raw
                // file bytes with a type taken from the name.
                r.File(Store.LocalPath(shared.Path), MimeTypes.Of(shared.Name));
                return true;
            }
            // Resumable sessions are addressed by their URL alone.
            if (s.Length == 2 && s[0] == "session")
                return ResumableChunk(r, s[1]);

            if (!_server.IsAuthorized(r.Raw, Provider))
            {
                r.Json(401, new JObject { { "error", new JObject { { "code", 401 }, { "message", "Invalid Credentials" }, { "status", "UNAUTHENTICATED" } } } });
                return true;
            }

            if (s.Length == 4 && s[0] == "upload" && s[1] == "drive" && s[2] == "v3" && s[3] == "files" && r.Method == "POST")
                return Upload(r);
            if (s.Length < 3 || s[0] != "drive" || s[1] != "v3")
                return false;
            var rest = s.Skip(2).ToArray();

            if (rest.Length == 1 && rest[0] == "about" && r.Method == "GET")
            {
                r.Json(200, new JObject
                {
                    { "storageQuota", new JObject { { "limit", Store.QuotaTotal.ToString() }, { "usage", Store.UsedBytes().ToString() } } },
                    { "importFormats", new JObject
                        {
                            { "text/plain", new JArray("application/vnd.google-apps.document") },
                            // Office and OpenDocument files, as Google Docs/Sheets/Slides import them (GoogleDriveApps).
                            { "application/msword", new JArray("application/vnd.google-apps.document") },
                            { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", new JArray("application/vnd.google-apps.document") },
                            { "application/vnd.oasis.opendocument.text", new JArray("application/vnd.google-apps.document") },
                            { "application/rtf", new JArray("application/vnd.google-apps.document") },
                            { "application/vnd.ms-excel", new JArray("application/vnd.google-apps.spreadsheet") },
                            { "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", new JArray("application/vnd.google-apps.spreadsheet") },
                            { "application/vnd.oasis.opendocument.spreadsheet", new JArray("application/vnd.google-apps.spreadsheet") },
                            { "text/csv", new JArray("application/vnd.google-apps.spreadsheet") },
                            { "application/vnd.ms-powerpoint", new JArray("application/vnd.google-apps.presentation") },
                            { "application/vnd.openxmlformats-officedocument.presentationml.presentation", new JArray("application/vnd.google-apps.presentation") },
                            { "application/vnd.oasis.opendocument.presentation", new JArray("application/vnd.google-apps.presentation") }
                        } },
                    { "exportFormats", new JObject { { "application/vnd.google-apps.document", new JArray("text/plain", "application/pdf") } } }
                });
                return true;
            }
            if (rest[0] != "files")
                return false;
            if (rest.Length == 1)
            {
                if (r.Method == "GET")
                    return List(r);
                if (r.Method == "POST")
                    return Create(r);
                return false;
            }

            var item = Store.GetById(rest[1]);
            if (rest.Length == 2)
            {
                switch (r.Method)
                {
                    case "GET":
                        if (r.Q("alt") == "media")
                        {
                            if (item.IsDirectory)
                                throw new StoreException(403, "A folder has no content.");
                            r.File(Store.LocalPath(item.Path), MimeTypes.Of(item.Name));
                        }
                        else
                            r.Json(200, FileJson(r, item));
                        return true;
                    case "PUT":
                    case "PATCH":
                        return Update(r, item);
                    case "DELETE":
                        Store.Delete(item.Path);
                        _permissions.TryRemove(item.Id, out _);
                        r.Empty(204);
                        return true;
                }
                return false;
            }
            if (rest.Length == 3 && rest[2] == "copy" && r.Method == "POST")
            {
                if (item.IsDirectory)
                    throw new StoreException(403, "Folders cannot be copied.");
                var body = r.BodyJson;
                var parentId = (body["parents"] as JArray)?.FirstOrDefault()?.ToString();
                var parent = parentId != null ? Store.GetById(parentId).Path : Store.ParentOf(item.Path);
                var name = body["name"]?.ToString();
                var copy = Store.Copy(item.Path, parent, string.IsNullOrEmpty(name) ? ("Copy of " + item.Name) : name, true);
                r.Json(200, FileJson(r, copy));
                return true;
            }
            if (rest.Length >= 3 && rest[2] == "permissions")
                return Permissions(r, item, rest.Skip(3).ToArray());
            return false;
        }

        private bool List(Request r)
        {
            var query = r.Q("q") ?? string.Empty;
            IEnumerable<StoreItem> items;
            // Only the patterns matched below are applied. Any other query term, including
            // and/or/not logic and name equality, is ignored here rather than evaluated as Drive
            // does.
            var parent = Regex.Match(query, @"'([^']*)'\s+in\s+parents");
            if (parent.Success)
                items = Store.List(Store.GetById(parent.Groups[1].Value).Path);
            else
                items = Store.Walk("/");

            if (Regex.IsMatch(query, @"trashed\s*=\s*true") || Regex.IsMatch(query, @"sharedWithMe\s*=\s*true") || Regex.IsMatch(query, @"starred\s*=\s*true"))
                items = Enumerable.Empty<StoreItem>();
            var notMime = Regex.Match(query, @"not\s+mimeType\s*=\s*'([^']*)'");
            if (notMime.Success)
                items = items.Where(i => (i.IsDirectory ? FolderMimeType : MimeTypes.Of(i.Name)) != notMime.Groups[1].Value);
            var text = Regex.Match(query, @"(?:fullText|name)\s+contains\s+'((?:\\.|[^'\\])*)'");
            if (text.Success)
            {
                var needle = Regex.Replace(text.Groups[1].Value, @"\\(.)", "$1");
                items = items.Where(i => i.Name.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            var all = items.ToList();
            // The page token is a plain offset into the full result list, and the request's
            // pageSize parameter is ignored. Real Drive honours pageSize and returns opaque
            // tokens. For example, with 250 items the tokens are "100" and then "200".
            var skip = int.TryParse(r.Q("pageToken"), out var token) ? token : 0;
            var page = all.Skip(skip).Take(PageSize).ToList();
            var json = new JObject { { "files", new JArray(page.Select(i => FileJson(r, i))) } };
            if (skip + page.Count < all.Count)
                json["nextPageToken"] = (skip + page.Count).ToString();
            r.Json(200, json);
            return true;
        }

        /// <summary>POST files: metadata only, i.e. a folder (or an empty file of another type).</summary>
        private bool Create(Request r)
        {
            var body = r.BodyJson;
            var parentId = (body["parents"] as JArray)?.FirstOrDefault()?.ToString() ?? Store.RootId;
            var parent = Store.GetById(parentId);
            var name = body["name"]?.ToString();
            var created = body["mimeType"]?.ToString() == FolderMimeType
                ? Store.CreateFolder(parent.Path, name, true)
                : Store.WriteFile(parent.Path, Store.FreeName(parent.Path, name), Array.Empty<byte>());
            r.Json(200, FileJson(r, created));
            return true;
        }

        /// <summary>PUT/PATCH files/{id}: a new name and/or removeParents/addParents (a move).</summary>
        private bool Update(Request r, StoreItem item)
        {
            var body = r.BodyJson;
            var name = body["name"]?.ToString();
            var add = r.Q("addParents");
            var remove = r.Q("removeParents");
            var parent = Store.ParentOf(item.Path);
            // removeParents and addParents are each read as a single folder id. Drive accepts
            // comma-separated lists of ids in both.
            if (!string.IsNullOrEmpty(remove) && Store.GetById(remove).Path != parent)
                throw new StoreException(400, "The item is not in the folder to remove it from.");
            if (!string.IsNullOrEmpty(add))
                parent = Store.GetById(add).Path;
            var updated = Store.Move(item.Path, parent, string.IsNullOrEmpty(name) ? null : name);
            r.Json(200, FileJson(r, updated));
            return true;
        }

        private bool Upload(Request r)
        {
            var type = r.Q("uploadType");
            if (type == "multipart")
            {
                var parts = MultipartPart.Parse(r.Header("Content-Type"), r.Body);
                if (parts.Count < 2)
                    throw new StoreException(400, "A multipart upload has a metadata part and a media part.");
                var metadata = JObject.Parse(Encoding.UTF8.GetString(parts[0].Content));
                var item = WriteNew(metadata, new MemoryStream(parts[1].Content, false));
                r.Json(200, FileJson(r, item));
                return true;
            }
            if (type == "resumable")
            {
                var metadata = r.BodyJson;
                var parentId = (metadata["parents"] as JArray)?.FirstOrDefault()?.ToString() ?? Store.RootId;
                Store.GetById(parentId);
                var session = new Session
                {
                    Id = Guid.NewGuid().ToString("N"),
                    Metadata = metadata,
                    TempFile = Path.Combine(Path.GetTempPath(), "gdrive-upload-" + Guid.NewGuid().ToString("N"))
                };
                long.TryParse(r.Header("X-Upload-Content-Length"), out session.Total);
                File.WriteAllBytes(session.TempFile, Array.Empty<byte>());
                _sessions[session.Id] = session;
                r.Response.AddHeader("Location", r.BaseUrl + "/gdrive/session/" + session.Id);
                r.Empty(200);
                return true;
            }
            throw new StoreException(400, "Unknown uploadType: " + type);
        }

        /// <summary>
        /// PUT on a session: "bytes */total" asks how far it got; "bytes a-b/total" adds a chunk.
        /// Unfinished answers are 308 with "Range: bytes=0-{last}" (none before the first byte);
        /// the last chunk answers 200 with the file.
        /// </summary>
        private bool ResumableChunk(Request r, string id)
        {
            if (!_sessions.TryGetValue(id, out var session))
            {
                r.Json(404, new JObject { { "error", new JObject { { "code", 404 }, { "message", "Upload session not found." } } } });
                return true;
            }
            if (r.Method != "PUT")
                return false;
            var range = r.Header("Content-Range") ?? string.Empty;
            var spec = range.Substring(range.IndexOf(' ') + 1);
            var slash = spec.IndexOf('/');
            if (slash < 0)
                throw new StoreException(400, "Content-Range is malformed: " + range);
            if (long.TryParse(spec.Substring(slash + 1), out var total))
                session.Total = total;

            lock (session)
            {
                var received = new FileInfo(session.TempFile).Length;
                if (spec.StartsWith("*", StringComparison.Ordinal))
                    return Progress(r, session, received);

                var dash = spec.IndexOf('-');
                var first = long.Parse(spec.Substring(0, dash));
                var last = long.Parse(spec.Substring(dash + 1, slash - dash - 1));
                if (first != received)
                    return Progress(r, session, received);
                var body = r.Body;
                if (body.Length != last - first + 1)
                    throw new StoreException(400, "The body length does not match Content-Range.");
                using (var file = new FileStream(session.TempFile, FileMode.Append))
                    file.Write(body, 0, body.Length);
                return Progress(r, session, received + body.Length);
            }
        }

        private bool Progress(Request r, Session session, long received)
        {
            if (session.Total > 0 && received >= session.Total)
            {
                StoreItem item;
                using (var content = File.OpenRead(session.TempFile))
                    item = WriteNew(session.Metadata, content);
                File.Delete(session.TempFile);
                _sessions.TryRemove(session.Id, out _);
                r.Json(200, FileJson(r, item));
                return true;
            }
            r.Response.StatusCode = 308;
            if (received > 0)
                r.Response.AddHeader("Range", "bytes=0-" + (received - 1));
            r.Response.ContentLength64 = 0;
            return true;
        }

        /// <summary>Drive allows two files of one name in a folder; here a second one gets a free name.</summary>
        private StoreItem WriteNew(JObject metadata, Stream content)
        {
            var parentId = (metadata["parents"] as JArray)?.FirstOrDefault()?.ToString() ?? Store.RootId;
            var parent = Store.GetById(parentId);
            var name = metadata["name"]?.ToString() ?? "Untitled";
            return Store.WriteFile(parent.Path, Store.FreeName(parent.Path, name), content);
        }

        private bool Permissions(Request r, StoreItem item, string[] rest)
        {
            var list = _permissions.GetOrAdd(item.Id, _ => new List<JObject> { new JObject { { "id", "owner" }, { "type", "user" }, { "role", "owner" } } });
            lock (list)
            {
                if (rest.Length == 0 && r.Method == "GET")
                {
                    r.Json(200, new JObject { { "permissions", new JArray(list.Select(p => p.DeepClone())) } });
                    return true;
                }
                if (rest.Length == 0 && r.Method == "POST")
                {
                    var body = r.BodyJson;
                    // A missing type or role defaults to anyone/reader here, while Drive rejects a
                    // permission request that lacks them. Email addresses and domains in the body
                    // are not read.
                    var permission = new JObject { { "id", Guid.NewGuid().ToString("N") }, { "type", body["type"]?.ToString() ?? "anyone" }, { "role", body["role"]?.ToString() ?? "reader" } };
                    list.Add(permission);
                    r.Json(200, permission);
                    return true;
                }
                if (rest.Length == 1 && r.Method == "DELETE")
                {
                    var permission = list.FirstOrDefault(p => p["id"]?.ToString() == rest[0]);
                    if (permission == null)
                        throw new StoreException(404, "Permission not found: " + rest[0]);
                    if (permission["role"]?.ToString() == "owner")
                    {
                        r.Json(403, new JObject { { "error", new JObject { { "code", 403 }, { "message", "The owner of a file cannot be removed." }, { "errors", new JArray(new JObject { { "reason", "cannotRemoveOwner" } }) } } } });
                        return true;
                    }
                    list.Remove(permission);
                    r.Empty(204);
                    return true;
                }
            }
            return false;
        }

        private JObject FileJson(Request r, StoreItem item)
        {
            // The fields parameter is ignored, so every response carries this full set. Drive v3
            // returns only kind, id, name and mimeType unless fields asks for more. "shared" is
            // true here only after an "anyone" permission is added, while Drive also counts
            // sharing with users.
            var json = new JObject
            {
                { "kind", "drive#file" },
                { "id", item.Id },
                { "name", item.Path == "/" ? "My Drive" : item.Name },
                { "mimeType", item.IsDirectory ? FolderMimeType : MimeTypes.Of(item.Name) },
                { "createdTime", Request.Iso(item.Created) },
                { "modifiedTime", Request.Iso(item.Modified) },
                { "trashed", false },
                { "shared", _permissions.TryGetValue(item.Id, out var perms) && perms.Any(p => p["type"]?.ToString() == "anyone") },
                { "webViewLink", r.BaseUrl + "/gdrive/view/" + item.Id }
            };
            if (item.Path != "/")
                json["parents"] = new JArray(Store.IdOf(Store.ParentOf(item.Path)));
            if (!item.IsDirectory)
            {
                json["size"] = item.Size.ToString();
                json["quotaBytesUsed"] = item.Size.ToString();
            }
            return json;
        }

        private sealed class Session
        {
            public string Id;
            public JObject Metadata;
            public string TempFile;
            public long Total;
        }
    }
}
