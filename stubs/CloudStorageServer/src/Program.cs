// Part of the local replacement for the cloud storage providers' HTTP APIs (see CloudServer.cs).
using System;
using System.IO;
using System.Threading;

namespace CloudStorageServer
{
    /// <summary>
    /// Runs the replacement server until Ctrl-C:
    ///   dotnet out/CloudStorageServer.dll [--root FOLDER] [--port PORT]
    /// It prints the base URL and the environment settings that point the providers at it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var root = Path.Combine(Path.GetTempPath(), "dalmelio-cloud-storage");
            var port = 0;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--root" && i + 1 < args.Length)
                    root = args[++i];
                else if (args[i] == "--port" && i + 1 < args.Length)
                    port = int.Parse(args[++i]);
                else
                {
                    Console.Error.WriteLine("usage: CloudStorageServer [--root FOLDER] [--port PORT]");
                    return 2;
                }
            }

            using (var server = new CloudServer(root, port).Start())
            {
                Console.WriteLine(server.BaseUrl);
                Console.WriteLine("DALMELIO_ONEDRIVE_API_URL=" + server.OneDriveApiUrl);
                Console.WriteLine("DALMELIO_ONEDRIVE_LOGIN_URL=" + server.OneDriveLoginUrl);
                Console.WriteLine("DALMELIO_KOOFR_URL=" + server.KoofrUrl);
                Console.WriteLine("DALMELIO_BOX_URL=" + server.BoxUrl);
                Console.WriteLine("DALMELIO_OPENDRIVE_URL=" + server.OpenDriveUrl);
                Console.WriteLine("DALMELIO_GOOGLEDRIVE_URL=" + server.GoogleDriveUrl);
                Console.WriteLine("files: " + server.Folder);
                Console.Out.Flush();

                var done = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    done.Set();
                };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
                done.Wait();
            }
            return 0;
        }
    }
}
