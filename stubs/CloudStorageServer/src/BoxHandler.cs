// Part of the local replacement for the cloud storage providers' HTTP APIs (see CloudServer.cs).
using System;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudStorageServer
{
    /// <summary>
    /// The Box endpoints Box.Api and Box.TransferApi call, under /box: sign-in (/oauth2/authorize,
    /// /oauth2/token) and the content API (/2.0/...), uploads included (POST /2.0/files/content).
    /// "0" is the top folder ("All Files").
    /// </summary>
    internal sealed class BoxHandler : IProviderHandler
    {
        private const string Provider = "box";
        private readonly CloudServer _server;
        private readonly ConcurrentDictionary<string, string> _sharedLinks = new ConcurrentDictionary<string, string>();

        public BoxHandler(CloudServer server, Store store)
        {
            _server = server;
            Store = store;
        }

        public string Prefix => Provider;

        public Store Store { get; }

        /// <summary>Entries per listing page (Box's default limit is 100).</summary>
        public int PageSize { get; set; } = 100;

        /// <summary>Upload limit reported for the user, in bytes.</summary>
        public long MaxUploadSize { get; set; } = 5L * 1024 * 1024 * 1024;

        public bool Handle(Request r)
        {
            var s = r.Segments.Skip(1).ToArray();
            if (s.Length == 2 && s[0] == "oauth2")
                return HandleOAuth(r, s[1]);
            if (s.Length == 2 && s[0] == "shared" && r.Method == "GET")
                return ServeShared(r, s[1]);
            if (s.Length < 2 || s[0] != "2.0")
                return false;
            if (!_server.IsAuthorized(r.Raw, Provider))
            {
                r.Json(401, new JObject { { "type", "error" }, { "status", 401 }, { "code", "unauthorized" }, { "message", "The access token is missing, unknown or expired." } });
                return true;
            }

            var rest = s.Skip(1).ToArray();
            if (rest.Length == 2 && rest[0] == "users" && rest[1] == "me" && r.Method == "GET")
            {
                var used = Store.UsedBytes();
                r.Json(200, new JObject
                {
                    { "type", "user" }, { "id", "1" }, { "name", "Local user" }, { "login", "user@example.com" },
                    { "space_amount", Store.QuotaTotal }, { "space_used", used }, { "max_upload_size", MaxUploadSize }
                });
                return true;
            }
            if (rest.Length == 1 && rest[0] == "search" && r.Method == "GET")
            {
                var q = r.Q("query") ?? string.Empty;
                // Matches only item names, by case-insensitive substring, and an absent query
                // matches every item; Box search also looks at file content, descriptions and
                // tags.
                var found = Store.Walk("/").Where(i => i.Name.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                return Page(r, found);
            }
            if (rest.Length == 1 && rest[0] == "folders" && r.Method == "POST")
            {
                var body = r.BodyJson;
                var parent = Store.GetById(body["parent"]?["id"]?.ToString());
                var created = Store.CreateFolder(parent.Path, body["name"]?.ToString(), false);
                r.Json(201, ItemJson(r, created));
                return true;
            }
            if (rest.Length == 2 && rest[0] == "files" && rest[1] == "content" && r.Method == "POST")
                return Upload(r);
            if (rest.Length < 2 || (rest[0] != "files" && rest[0] != "folders"))
                return false;

            var folder = rest[0] == "folders";
            var item = Store.GetById(rest[1]);
            if (item.IsDirectory != folder)
                throw new StoreException(404, "Item not found: " + rest[1]);

            if (rest.Length == 2)
            {
                switch (r.Method)
                {
                    case "GET":
                        r.Json(200, ItemJson(r, item));
                        return true;
                    case "PUT":
                        return Update(r, item);
                    case "DELETE":
                        if (folder && r.Q("recursive") != "true" && Store.List(item.Path).Count > 0)
                        {
                            r.Json(400, new JObject { { "type", "error" }, { "status", 400 }, { "code", "folder_not_empty" }, { "message", "The folder is not empty." } });
                            return true;
                        }
                        Store.Delete(item.Path);
                        r.Empty(204);
                        return true;
                }
                return false;
            }
            if (rest.Length == 3 && rest[2] == "items" && folder && r.Method == "GET")
                return Page(r, Store.List(item.Path));
            if (rest.Length == 3 && rest[2] == "copy" && r.Method == "POST")
            {
                var body = r.BodyJson;
                var parent = Store.GetById(body["parent"]?["id"]?.ToString());
                var name = body["name"]?.ToString();
                var copy = Store.Copy(item.Path, parent.Path, string.IsNullOrEmpty(name) ? null : name, false);
                r.Json(201, ItemJson(r, copy));
                return true;
            }
            if (rest.Length == 3 && rest[2] == "content" && !folder && r.Method == "GET")
            {
                // Sends the bytes directly (200, or 206 for a Range header), whereas Box answers
                // this call with a 302 redirect to a download URL.
                r.File(Store.LocalPath(item.Path), MimeTypes.Of(item.Name));
                return true;
            }
            return false;
        }

        private bool HandleOAuth(Request r, string endpoint)
        {
            if (endpoint == "authorize" && r.Method == "GET")
            {
                var redirect = r.Q("redirect_uri");
                if (string.IsNullOrEmpty(redirect))
                {
                    r.Error(400, "invalid_request", "redirect_uri is missing");
                    return true;
                }
                var separator = redirect.Contains('?') ? "&" : "?";
                // client_id and response_type are not checked here, though Box's authorize
                // endpoint requires both.
                r.Redirect(redirect + separator + "code=" + Guid.NewGuid().ToString("N") + "&state=" + Uri.EscapeDataString(r.Q("state") ?? string.Empty));
                return true;
            }
            if (endpoint == "token" && r.Method == "POST")
            {
                var form = r.Form;
                form.TryGetValue("grant_type", out var grant);
                JObject tokens = null;
                // Any non-empty code is accepted, however often it is reused; Box codes are
                // single-use and expire within seconds.
                if (grant == "authorization_code" && form.TryGetValue("code", out var code) && !string.IsNullOrEmpty(code))
                    tokens = _server.IssueTokens(Provider);
                else if (grant == "refresh_token" && form.TryGetValue("refresh_token", out var refresh))
                    tokens = _server.RefreshTokens(Provider, refresh);
                if (tokens == null)
                    r.Json(400, new JObject { { "error", "invalid_grant" }, { "error_description", "The code or refresh token is not valid." } });
                else
                    r.Json(200, tokens);
                return true;
            }
            return false;
        }

        /// <summary>PUT on an item: a new name, a new parent, and/or a shared link.</summary>
        private bool Update(Request r, StoreItem item)
        {
            var body = r.BodyJson;
            var name = body["name"]?.ToString();
            var parentId = body["parent"]?["id"]?.ToString();
            if (!string.IsNullOrEmpty(name) || parentId != null)
            {
                var parent = parentId != null ? Store.GetById(parentId).Path : Store.ParentOf(item.Path);
                item = Store.Move(item.Path, parent, string.IsNullOrEmpty(name) ? null : name);
            }
            var link = body["shared_link"];
            if (link != null)
            {
                if (link.Type == JTokenType.Null)
                    _sharedLinks.TryRemove(item.Id, out _);
                else
                    _sharedLinks.GetOrAdd(item.Id, _ => Guid.NewGuid().ToString("N"));
            }
            r.Json(200, ItemJson(r, item));
            return true;
        }

        /// <summary>
        /// Multipart upload: the "attributes" part names the file and its parent folder, the
        /// "file" part holds the content. A name already in the folder is refused (409).
        /// </summary>
        private bool Upload(Request r)
        {
            var parts = MultipartPart.Parse(r.Header("Content-Type"), r.Body);
            var attributes = parts.FirstOrDefault(p => p.Disposition("name") == "attributes");
            var file = parts.FirstOrDefault(p => p.Disposition("filename") != null || p.Disposition("name") == "file");
            if (attributes == null || file == null)
                throw new StoreException(400, "The upload needs an attributes part and a file part.");
            var json = JObject.Parse(System.Text.Encoding.UTF8.GetString(attributes.Content));
            var parent = Store.GetById(json["parent"]?["id"]?.ToString());
            var name = json["name"]?.ToString();
            if (Store.Exists(Store.Combine(parent.Path, name)))
            {
                // Unlike Box, this 409 body carries no context_info naming the conflicting item.
                r.Json(409, new JObject { { "type", "error" }, { "status", 409 }, { "code", "item_name_in_use" }, { "message", "Item with the same name already exists" } });
                return true;
            }
            var item = Store.WriteFile(parent.Path, name, file.Content);
            r.Json(201, new JObject { { "total_count", 1 }, { "entries", new JArray(ItemJson(r, item)) } });
            return true;
        }

        private bool Page(Request r, System.Collections.Generic.List<StoreItem> all)
        {
            var offset = int.TryParse(r.Q("offset"), out var o) ? o : 0;
            var limit = int.TryParse(r.Q("limit"), out var l) ? Math.Min(l, 1000) : PageSize;
            var page = all.Skip(offset).Take(limit);
            r.Json(200, new JObject
            {
                { "total_count", all.Count }, { "offset", offset }, { "limit", limit },
                { "entries", new JArray(page.Select(i => ItemJson(r, i))) }
            });
            return true;
        }

        private bool ServeShared(Request r, string token)
        {
            var id = _sharedLinks.FirstOrDefault(l => l.Value == token).Key;
            var path = id == null ? null : Store.PathOf(id);
            if (path == null || Store.IsDirectory(path))
            {
                r.Error(404, "not_found", "The link does not lead to a file.");
                return true;
            }
            r.File(Store.LocalPath(path), MimeTypes.Of(path));
            return true;
        }

        private JObject ItemJson(Request r, StoreItem item)
        {
            // Folders report size 0, whereas Box gives a folder's size as the total of its
            // contents.
            var json = new JObject
            {
                { "type", item.IsDirectory ? "folder" : "file" },
                { "id", item.Id },
                { "name", item.Path == "/" ? "All Files" : item.Name },
                { "size", item.IsDirectory ? 0 : item.Size },
                { "created_at", Request.Iso(item.Created) },
                { "modified_at", Request.Iso(item.Modified) }
            };
            if (item.Path != "/")
                json["parent"] = new JObject { { "type", "folder" }, { "id", Store.IdOf(Store.ParentOf(item.Path)) } };
            // The link URL serves the file's bytes from this server, with access always "open"
            // whatever access the PUT asked for; a Box shared link leads to a web page and keeps
            // the requested access.
            json["shared_link"] = _sharedLinks.TryGetValue(item.Id, out var token)
                ? new JObject { { "url", r.BaseUrl + "/box/shared/" + token }, { "access", "open" } }
                : (JToken)JValue.CreateNull();
            return json;
        }
    }
}
