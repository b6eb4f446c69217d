// Stand-in for the product's licence server (not rebuilt): it refuses every request, as a licence
// server that knows no key, trial or machine would. Each answer is 4xx with the error body the
// program reads ({"Code":…,"Description":…}); start-trial answers 1001 (a trial was already used).
// In-process: new RefusingLicenseServer().Start(), then point ServiceEndpoints.BaseUrl at Url.
// As a program: dotnet out/LicenseServer.dll [port]
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace LicenseServer
{
    public sealed class RefusingLicenseServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public RefusingLicenseServer(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Url + "/");
        }

        public string Url { get; }

        public RefusingLicenseServer Start()
        {
            _listener.Start();
            _ = Task.Run(Serve);
            return this;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;                                   // stopped
                }
                var path = context.Request.Url.AbsolutePath.TrimEnd('/');
                var (status, code, description) = path.EndsWith("/start-trial", StringComparison.OrdinalIgnoreCase)
                    ? (409, 1001, "A trial was already used on this machine.")
                    : path.EndsWith("/activate", StringComparison.OrdinalIgnoreCase)
                        ? (404, 1002, "Unknown licence key.")
                        : (403, 1000, "Refused.");
                var body = Encoding.UTF8.GetBytes($"{{\"Code\":{code},\"Description\":\"{description}\"}}");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            using var server = new RefusingLicenseServer(args.Length > 0 ? int.Parse(args[0]) : 0).Start();
            Console.WriteLine(server.Url);
            Console.ReadLine();
        }
    }
}
