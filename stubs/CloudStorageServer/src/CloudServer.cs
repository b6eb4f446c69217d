// Local replacement for the HTTP APIs of the cloud storage providers the program talks to
// (OneDrive/Microsoft Graph, Google Drive, Koofr, Box, OpenDrive). It serves the endpoints those providers' Api and
// TransferApi classes call, storing the files in a local folder (one subfolder per provider) and
// computing every answer from what that folder holds. Sign-in is a plain stand-in: the
// authorize page redirects straight back with a code, and the token endpoints hand out tokens.
// Run it as a program (see Program.cs) or start it in-process (new CloudServer(folder).Start()).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudStorageServer
{
    /// <summary>
    /// The replacement server on 127.0.0.1. Each provider is served under its own path:
    /// OneDriveApiUrl / OneDriveLoginUrl, GoogleDriveUrl, KoofrUrl, BoxUrl, OpenDriveUrl (see the properties for the settings
    /// they go into).
    /// </summary>
    public sealed class CloudServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, string> _accessTokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> _refreshTokens = new ConcurrentDictionary<string, string>();
        private readonly List<IProviderHandler> _handlers = new List<IProviderHandler>();
        private CancellationTokenSource _stop;
        private Task _loop;

        public CloudServer(string folder, int port = 0)
        {
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
            Port = port > 0 ? port : FreePort();
            BaseUrl = "http://127.0.0.1:" + Port;
            OneDrive = new OneDriveHandler(this, new Store(Path.Combine(Folder, "onedrive"), "root"));
            Koofr = new KoofrHandler(this, new Store(Path.Combine(Folder, "koofr"), "/"));
            Box = new BoxHandler(this, new Store(Path.Combine(Folder, "box"), "0"));
            OpenDrive = new OpenDriveHandler(this, new Store(Path.Combine(Folder, "opendrive"), "0"));
            GoogleDrive = new GoogleDriveHandler(this, new Store(Path.Combine(Folder, "gdrive"), "root"));
            _handlers.Add(OneDrive);
            _handlers.Add(OpenDrive);
            _handlers.Add(GoogleDrive);
            _handlers.Add(Koofr);
            _handlers.Add(Box);
        }

        /// <summary>Folder holding the providers' files: onedrive/, gdrive/, koofr/, box/, opendrive/.</summary>
        public string Folder { get; }

        public int Port { get; }

        /// <summary>"http://127.0.0.1:{Port}".</summary>
        public string BaseUrl { get; }

        internal OneDriveHandler OneDrive { get; }

        internal KoofrHandler Koofr { get; }

        internal BoxHandler Box { get; }

        internal OpenDriveHandler OpenDrive { get; }

        internal GoogleDriveHandler GoogleDrive { get; }

        /// <summary>Setting OneDrive.Endpoints.GraphUrl (environment DALMELIO_ONEDRIVE_API_URL).</summary>
        public string OneDriveApiUrl => BaseUrl + "/onedrive/v1.0";

        /// <summary>Setting OneDrive.Endpoints.LoginUrl (environment DALMELIO_ONEDRIVE_LOGIN_URL).</summary>
        public string OneDriveLoginUrl => BaseUrl + "/onedrive/login";

        /// <summary>Setting Koofr.Constants.API_URL (environment DALMELIO_KOOFR_URL).</summary>
        public string KoofrUrl => BaseUrl + "/koofr";

        /// <summary>Root of Box.Constants' URLs (environment DALMELIO_BOX_URL).</summary>
        public string BoxUrl => BaseUrl + "/box";

        /// <summary>Setting OpenDrive.Constants.ApiUrl (environment DALMELIO_OPENDRIVE_URL).</summary>
        public string OpenDriveUrl => BaseUrl + "/opendrive";

        /// <summary>Root of GoogleDrive.Endpoints' URLs (environment DALMELIO_GOOGLEDRIVE_URL).</summary>
        public string GoogleDriveUrl => BaseUrl + "/gdrive";

        /// <summary>Local folder of one provider's files ("onedrive", "gdrive", "koofr", "box", "opendrive").</summary>
        public string ProviderFolder(string provider) => Path.Combine(Folder, provider);

        /// <summary>
        /// User names and passwords the password-based replacements (Koofr, OpenDrive) accept.
        /// </summary>
        public Dictionary<string, string> Users { get; } = new Dictionary<string, string> { { "user@example.com", "password" } };

        /// <summary>
        /// Items per listing page of the paged APIs (OneDrive @odata.nextLink, Google Drive
        /// nextPageToken, Box offset); small values make the providers follow several pages.
        /// </summary>
        public int PageSize
        {
            get => OneDrive.PageSize;
            set
            {
                OneDrive.PageSize = value;
                GoogleDrive.PageSize = value;
                Box.PageSize = value;
            }
        }

        /// <summary>Every request served, as "METHOD /path?query", for tests to check calls.</summary>
        public ConcurrentQueue<string> RequestLog { get; } = new ConcurrentQueue<string>();

        public CloudServer Start()
        {
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _stop = new CancellationTokenSource();
            _loop = Task.Run(() => Loop(_stop.Token));
            return this;
        }

        public void Stop()
        {
            if (_stop == null)
                return;
            _stop.Cancel();
            try
            {
                _listener.Stop();
            }
            catch (ObjectDisposedException)
            {
            }
            _stop = null;
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        /// <summary>
        /// Makes every access token issued so far invalid (answered with 401), as when tokens
        /// expire; refresh tokens stay valid.
        /// </summary>
        public void ExpireAccessTokens()
        {
            _accessTokens.Clear();
        }

        /// <summary>Makes every OpenDrive session issued so far unknown (answered with 401).</summary>
        public void ExpireOpenDriveSessions()
        {
            OpenDrive.ExpireSessions();
        }

        /// <summary>A new access/refresh token pair for the provider, as the token endpoints answer it.</summary>
        internal JObject IssueTokens(string provider)
        {
            var access = provider + "-at-" + Guid.NewGuid().ToString("N");
            var refresh = provider + "-rt-" + Guid.NewGuid().ToString("N");
            _accessTokens[access] = provider;
            _refreshTokens[refresh] = provider;
            return new JObject
            {
                { "token_type", "Bearer" },
                { "access_token", access },
                { "refresh_token", refresh },
                { "expires_in", 3600 }
            };
        }

        /// <summary>A new access token for a known refresh token, or null.</summary>
        internal JObject RefreshTokens(string provider, string refreshToken)
        {
            if (refreshToken == null || !_refreshTokens.TryGetValue(refreshToken, out var owner) || owner != provider)
                return null;
            _refreshTokens.TryRemove(refreshToken, out _);
            return IssueTokens(provider);
        }

        /// <summary>Whether the request carries a bearer token this server issued for the provider.</summary>
        internal bool IsAuthorized(HttpListenerRequest request, string provider)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer ", StringComparison.Ordinal))
                return false;
            return _accessTokens.TryGetValue(header.Substring(7).Trim(), out var owner) && owner == provider;
        }

        /// <summary>Whether the request's Basic credentials are those of a known user.</summary>
        internal bool IsBasicAuthorized(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.Ordinal))
                return false;
            string text;
            try
            {
                text = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return false;
            }
            var index = text.IndexOf(':');
            if (index < 0)
                return false;
            return Users.TryGetValue(text.Substring(0, index), out var password) && password == text.Substring(index + 1);
        }

        private async Task Loop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (token.IsCancellationRequested)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = new Request(context, BaseUrl);
            RequestLog.Enqueue(request.Method + " " + context.Request.RawUrl);
            try
            {
                var handler = _handlers.FirstOrDefault(h => request.Segments.Length > 0 && request.Segments[0] == h.Prefix);
                if (handler == null || !handler.Handle(request))
                    request.Error(404, "NotFound", "No such endpoint: " + request.Method + " " + request.Path);
            }
            catch (StoreException e)
            {
                request.Error(e.Status, e.Status == 404 ? "itemNotFound" : e.Status == 409 ? "nameAlreadyExists" : "invalidRequest", e.Message);
            }
            catch (Exception e)
            {
                request.Error(500, "generalException", e.Message);
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    internal interface IProviderHandler
    {
        /// <summary>First path segment the provider is served under.</summary>
        string Prefix { get; }

        /// <summary>Answers the request; false when no endpoint matches.</summary>
        bool Handle(Request request);
    }

    /// <summary>
    /// One request and its answer: the decoded path segments, query, body, and the writers.
    /// </summary>
    internal sealed class Request
    {
        private readonly HttpListenerContext _context;
        private byte[] _body;

        public Request(HttpListenerContext context, string baseUrl)
        {
            _context = context;
            BaseUrl = baseUrl;
            var raw = context.Request.RawUrl ?? "/";
            var queryIndex = raw.IndexOf('?');
            RawPath = queryIndex < 0 ? raw : raw.Substring(0, queryIndex);
            RawQuery = queryIndex < 0 ? string.Empty : raw.Substring(queryIndex + 1);
            Path = Uri.UnescapeDataString(RawPath);
            Segments = RawPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            Query = ParseQuery(RawQuery);
        }

        public string BaseUrl { get; }

        public string Method => _context.Request.HttpMethod.ToUpperInvariant();

        public string RawPath { get; }

        public string RawQuery { get; }

        /// <summary>The path, decoded.</summary>
        public string Path { get; }

        /// <summary>The path's segments, each decoded.</summary>
        public string[] Segments { get; }

        public Dictionary<string, string> Query { get; }

        public HttpListenerRequest Raw => _context.Request;

        public HttpListenerResponse Response => _context.Response;

        public string Header(string name) => _context.Request.Headers[name];

        public byte[] Body
        {
            get
            {
                if (_body == null)
                {
                    using (var memory = new MemoryStream())
                    {
                        _context.Request.InputStream.CopyTo(memory);
                        _body = memory.ToArray();
                    }
                }
                return _body;
            }
        }

        public string BodyText => Encoding.UTF8.GetString(Body);

        public JObject BodyJson => string.IsNullOrWhiteSpace(BodyText) ? new JObject() : JObject.Parse(BodyText);

        /// <summary>Fields of an application/x-www-form-urlencoded body.</summary>
        public Dictionary<string, string> Form => ParseQuery(BodyText);

        public string Q(string name) => Query.TryGetValue(name, out var value) ? value : null;

        public void Json(int status, JToken json)
        {
            var bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            Response.StatusCode = status;
            Response.ContentType = "application/json; charset=utf-8";
            Response.ContentLength64 = bytes.Length;
            Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Empty(int status)
        {
            Response.StatusCode = status;
            Response.ContentLength64 = 0;
        }

        public void Redirect(string url)
        {
            Response.StatusCode = 302;
            Response.RedirectLocation = url;
            Response.ContentLength64 = 0;
        }

        /// <summary>Error in the Graph shape, which Koofr and Box readers also accept as text.</summary>
        public void Error(int status, string code, string message)
        {
            try
            {
                Json(status, new JObject { { "error", new JObject { { "code", code }, { "message", message } } } });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends a local file; a "Range: bytes=a-b" header gets 206 with that part.
        /// </summary>
        public void File(string localPath, string contentType = "application/octet-stream")
        {
            using (var file = System.IO.File.OpenRead(localPath))
            {
                long start = 0, end = file.Length - 1;
                var range = Header("Range");
                var partial = false;
                if (!string.IsNullOrEmpty(range) && range.StartsWith("bytes=", StringComparison.Ordinal) && file.Length > 0)
                {
                    var parts = range.Substring(6).Split('-');
                    if (long.TryParse(parts[0], out var from))
                    {
                        start = from;
                        if (parts.Length > 1 && long.TryParse(parts[1], out var to))
                            end = Math.Min(to, file.Length - 1);
                        partial = true;
                    }
                }
                if (partial && start > end)
                {
                    Response.StatusCode = 416;
                    Response.AddHeader("Content-Range", "bytes */" + file.Length);
                    Response.ContentLength64 = 0;
                    return;
                }
                Response.StatusCode = partial ? 206 : 200;
                Response.ContentType = contentType;
                if (partial)
                    Response.AddHeader("Content-Range", $"bytes {start}-{end}/{file.Length}");
                var length = file.Length == 0 ? 0 : end - start + 1;
                Response.ContentLength64 = length;
                file.Seek(start, SeekOrigin.Begin);
                var buffer = new byte[81920];
                while (length > 0)
                {
                    var read = file.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
                    if (read <= 0)
                        break;
                    Response.OutputStream.Write(buffer, 0, read);
                    length -= read;
                }
            }
        }

        public static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var pair in (query ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var index = pair.IndexOf('=');
                var name = Uri.UnescapeDataString((index < 0 ? pair : pair.Substring(0, index)).Replace('+', ' '));
                var value = index < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(index + 1).Replace('+', ' '));
                result[name] = value;
            }
            return result;
        }

        public static string Iso(DateTime utc) => utc.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
    }
}
