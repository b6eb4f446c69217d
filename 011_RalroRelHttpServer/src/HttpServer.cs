using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace RalroRel.HttpServer
{
    /// <summary>
    /// The program's local web server on http://127.0.0.1:&lt;port&gt;/. A request for
    /// "/&lt;HttpRequestHandlerId&gt;/&lt;path&gt;" goes to the handler added with that id, and
    /// "&lt;path&gt;" is matched against the handler's routes.
    /// </summary>
    public static class HttpServer
    {
        private static readonly object SyncRoot = new object();
        private static readonly ConcurrentDictionary<string, HttpControllerRegistration> Handlers = new ConcurrentDictionary<string, HttpControllerRegistration>(StringComparer.OrdinalIgnoreCase);

        private static HttpListener _listener;
        private static int? _lastPort;
        private static DateTime _lastAccess;

        /// <summary>
        /// "http://127.0.0.1:&lt;port&gt;" without a trailing slash, or null while the server is
        /// stopped.
        /// </summary>
        public static string Url
        {
            get
            {
                var port = Port;
                return port.HasValue ? "http://127.0.0.1:" + port.Value : null;
            }
        }

        /// <summary>
        /// The port being listened on; null while the server is stopped.
        /// </summary>
        public static int? Port { get; private set; }

        /// <summary>
        /// When the last request arrived.
        /// </summary>
        public static DateTime LastAccess
        {
            get { return _lastAccess; }
        }

        /// <summary>
        /// Adds an IHttpController (routes from HttpMethodAttribute) or an IHttpRequestHandler
        /// (GET prefixes from HttpGetAttribute). A handler with the same id replaces the one added
        /// before, so adding the same object again is harmless.
        /// </summary>
        public static void AddHandler(object controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            var handler = controller as IHttpRequestHandler;
            if (handler == null)
            {
                throw new ArgumentException("A handler must implement IHttpController or IHttpRequestHandler.", nameof(controller));
            }

            var registration = new HttpControllerRegistration(handler);
            if (string.IsNullOrEmpty(registration.Id))
            {
                throw new ArgumentException("The handler has no HttpRequestHandlerId.", nameof(controller));
            }
            Handlers[registration.Id] = registration;
        }

        /// <summary>
        /// Starts listening unless already running. The port used before a Stop or Restart is
        /// taken again when it is still free, so URLs handed out earlier keep working; otherwise
        /// the system picks a free loopback port.
        /// </summary>
        public static void Start()
        {
            lock (SyncRoot)
            {
                if (_listener != null)
                {
                    return;
                }

                HttpListener listener = null;
                if (_lastPort.HasValue)
                {
                    listener = TryListen(_lastPort.Value);
                }

                for (var attempt = 0; listener == null && attempt < 10; attempt++)
                {
                    listener = TryListen(GetFreePort());
                }

                if (listener == null)
                {
                    throw new HttpListenerException(0, "Could not start the HTTP server on a loopback port.");
                }

                _listener = listener;
                var port = GetPort(listener);
                _lastPort = port;
                Port = port;
                _ = ListenAsync(listener);
            }
        }

        public static void Stop()
        {
            lock (SyncRoot)
            {
                var listener = _listener;
                _listener = null;
                Port = null;
                if (listener == null)
                {
                    return;
                }

                try
                {
                    listener.Stop();
                    listener.Close();
                }
                catch (Exception)
                {
                    // A listener that fails to close is dropped all the same.
                }
            }
        }

        public static void Restart()
        {
            lock (SyncRoot)
            {
                Stop();
                Start();
            }
        }

        private static string Prefix(int port)
        {
            return "http://127.0.0.1:" + port + "/";
        }

        private static int GetPort(HttpListener listener)
        {
            foreach (var prefix in listener.Prefixes)
            {
                return new Uri(prefix).Port;
            }
            return 0;
        }

        private static int GetFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            try
            {
                return ((IPEndPoint)probe.LocalEndpoint).Port;
            }
            finally
            {
                probe.Stop();
            }
        }

        private static HttpListener TryListen(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(Prefix(port));
            try
            {
                listener.Start();
                return listener;
            }
            catch (Exception)
            {
                listener.Close();
                return null;
            }
        }

        private static async Task ListenAsync(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    if (!listener.IsListening)
                    {
                        break;
                    }
                    await Task.Delay(10).ConfigureAwait(false);
                    continue;
                }

                _ = Task.Run(() => ProcessAsync(context));
            }
        }

        private static async Task ProcessAsync(HttpListenerContext context)
        {
            _lastAccess = DateTime.Now;

            // "/appab12c/file/a%20b.txt" gives the id "appab12c" and the path "/file/a b.txt".
            var absolutePath = context.Request.Url?.AbsolutePath ?? "/";
            var trimmed = absolutePath.TrimStart('/');
            var slash = trimmed.IndexOf('/');
            var id = Uri.UnescapeDataString(slash < 0 ? trimmed : trimmed.Substring(0, slash));
            var path = Uri.UnescapeDataString(slash < 0 ? "/" : trimmed.Substring(slash));

            var response = new HttpServerResponse(context.Response);
            HttpControllerRegistration registration = null;
            try
            {
                var request = new HttpServerRequest(context.Request, path);
                var args = new HttpRequestArgs(request, response);

                Task handling;
                if (!Handlers.TryGetValue(id, out registration) || !registration.TryHandle(args, out handling))
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    response.WriteString("Not Found", "text/plain");
                }
                else
                {
                    await handling.ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                await LogErrorAsync(registration, ex).ConfigureAwait(false);
                if (!response.HasStarted)
                {
                    try
                    {
                        response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    }
                    catch (Exception)
                    {
                        // The status stays as it was.
                    }
                }
            }

            try
            {
                response.Complete();
            }
            catch (Exception)
            {
                // The client went away or the body did not match the announced length.
                try
                {
                    response.Abort();
                }
                catch (Exception)
                {
                    // Nothing left to release.
                }
            }
        }

        private static async Task LogErrorAsync(HttpControllerRegistration registration, Exception exception)
        {
            if (registration == null)
            {
                return;
            }

            try
            {
                await registration.LogRequestError(exception).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // A failing error logger must not take the request loop down.
            }
        }
    }
}
