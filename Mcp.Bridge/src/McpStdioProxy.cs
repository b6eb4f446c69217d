/*
 * Relays a tool client's JSON-RPC lines between stdin/stdout and the running program. Run reads
 * each line, skips blanks, passes it to HandleLine and writes a reply line only when one comes
 * back. HandleLine reads the discovery file for every message. If no program is running and the
 * message is a request other than initialize or tools/list, it launches the program and waits for
 * its discovery file. With a discovery, the raw line is posted to the program with its token, and
 * the reply is passed through if it is JSON-RPC. When the program can't be reached, initialize and
 * tools/list are answered from the options and the tools cache, and other requests get an error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mcp.Bridge
{
    /// <summary>
    /// The stdio side of the tool server: a tool client starts the program with --mcp and talks
    /// JSON-RPC on stdin/stdout, one message per line. Each message goes to the running program's
    /// /rpc route (found through the discovery file, started when it isn't running); initialize and
    /// tools/list are answered here when the program can't be reached.
    /// </summary>
    public static class McpStdioProxy
    {
        /// <summary>
        /// The header that carries the discovery file's token on each forwarded request.
        /// </summary>
        public const string TokenHeader = "X-Dalmelio-Token";
        public const string RpcRoute = "rpc";

        public class ProxyOptions
        {
            public string DataDir { get; set; }

            public string ExecutablePath { get; set; }

            public string AppVersion { get; set; }

            public string LaunchArguments { get; set; }

            public string ServerName { get; set; }

            /// <summary>
            /// Called for the tool list only when the cache file can't be read or parsed.
            /// </summary>
            public Func<JArray> ToolsFallback { get; set; }

            /// <summary>
            /// How long StartProgram polls for the discovery file after launching the program.
            /// </summary>
            public TimeSpan StartTimeout { get; set; } = TimeSpan.FromSeconds(30);
        }

        public static Task Run(ProxyOptions options)
        {
            return Run(options, Console.In, Console.Out);
        }

        public static async Task Run(ProxyOptions options, TextReader input, TextWriter output)
        {
            // One client serves the whole session; the ten-minute timeout bounds each forwarded
            // call.
            using (var http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) })
            {
                string line;
                // ReadLineAsync returns null at the end of input, which ends the session.
                while ((line = await input.ReadLineAsync()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    var response = await HandleLine(options, http, line);
                    // Notifications produce null and so get no output line.
                    if (response == null) continue;
                    await output.WriteLineAsync(response);
                    // Flushed after every reply so the client receives it at once rather than when
                    // a buffer fills.
                    await output.FlushAsync();
                }
            }
        }

        private static async Task<string> HandleLine(ProxyOptions options, HttpClient http, string line)
        {
            JObject request;
            try
            {
                request = JObject.Parse(line);
            }
            catch (JsonException)
            {
                // No id can be known before parsing succeeds, so this reply carries a null id.
                return Error(null, -32700, "Parse error");
            }
            var id = request["id"];
            var method = (string)request["method"];
            // Read again for every line, so a program that starts or stops mid-session is noticed
            // on the next message.
            var discovery = BridgeDiscovery.ReadDiscoveryFile(options.DataDir);

            // initialize and tools/list can be answered locally and notifications need no reply,
            // so only other requests launch the program. For example, a tools/call with the
            // program closed starts it, while tools/list reads the cache.
            if (discovery == null && method != "initialize" && method != "tools/list" && id != null)
                discovery = await StartProgram(options);
            if (discovery != null)
            {
                try
                {
                    // The url may or may not end in "/"; trimming it keeps exactly one slash
                    // before the rpc route.
                    using (var message = new HttpRequestMessage(HttpMethod.Post, ((string)discovery["url"]).TrimEnd('/') + "/" + RpcRoute))
                    {
                        message.Headers.Add(TokenHeader, (string)discovery["token"]);
                        // The line is forwarded unchanged, so the program sees exactly what the
                        // client sent.
                        message.Content = new StringContent(line, Encoding.UTF8, "application/json");
                        using (var response = await http.SendAsync(message))
                        {
                            var text = await response.Content.ReadAsStringAsync();
                            // A notification, or an empty body, gives no output even when the
                            // program refused it.
                            if (id == null || string.IsNullOrWhiteSpace(text)) return null;
                            // A refusal or an error page is no JSON-RPC reply: the client gets one for its id.
                            JObject reply = null;
                            try { reply = JObject.Parse(text); } catch (JsonException) { }
                            // Only the presence of a "jsonrpc" member is checked. Any other body
                            // is wrapped, with its text, in an error for the client's id.
                            return reply?["jsonrpc"] != null ? text : Error(id, -32001, "The program refused the request: " + text);
                        }
                    }
                }
                catch (HttpRequestException)
                {
                    // The program went away since it wrote its discovery file: answer locally below.
                }
            }

            // Reached when there was no discovery, the launch failed, or the forwarded request
            // failed at the HTTP level.
            if (id == null) return null;
            switch (method)
            {
                case "initialize":
                    return Result(id, new JObject
                    {
                        ["protocolVersion"] = McpRpc.ProtocolVersion,
                        ["capabilities"] = new JObject { ["tools"] = new JObject() },
                        ["serverInfo"] = new JObject { ["name"] = options.ServerName, ["version"] = options.AppVersion }
                    });
                case "tools/list":
                    return Result(id, new JObject { ["tools"] = CachedTools(options) });
                default:
                    // Any other method, e.g. tools/call or ping, can't be served without the
                    // program.
                    return Error(id, -32002, "The program is not running and could not be started");
            }
        }

        private static JArray CachedTools(ProxyOptions options)
        {
            try
            {
                // The tools cache that BridgeDiscovery.WriteToolsCache wrote while the program was
                // running.
                return JArray.Parse(File.ReadAllText(Path.Combine(options.DataDir, BridgeDiscovery.ToolsCacheFileName)));
            }
            catch (Exception)
            {
                // A missing or broken cache falls back to the options' list, then to an empty
                // list.
                return options.ToolsFallback?.Invoke() ?? new JArray();
            }
        }

        private static async Task<JObject> StartProgram(ProxyOptions options)
        {
            // With no executable configured, nothing is launched and the request is answered
            // locally.
            if (string.IsNullOrEmpty(options.ExecutablePath)) return null;
            var path = options.ExecutablePath;
            var startInfo = new ProcessStartInfo { UseShellExecute = false, Arguments = options.LaunchArguments ?? "" };
            // A sibling .exe takes precedence. For example, with "app.exe" beside "app.dll" the
            // exe runs; without it, the proxy runs dotnet "app.dll" followed by the launch
            // arguments.
            var exe = Path.ChangeExtension(path, ".exe");
            if (path.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) && !File.Exists(exe))
            {
                startInfo.FileName = "dotnet";
                // The dll path is quoted ahead of the launch arguments, so a path with spaces
                // stays one argument.
                startInfo.Arguments = $"\"{path}\" {startInfo.Arguments}";
            }
            else
            {
                startInfo.FileName = File.Exists(exe) ? exe : path;
            }
            try
            {
                // The process handle is released at once; from here on the proxy follows the
                // program only through its discovery file.
                Process.Start(startInfo)?.Dispose();
            }
            catch (Exception)
            {
                return null;
            }

            // Polls every 250 ms until the deadline; with the default 30 s that is about 120 reads
            // at most.
            var deadline = DateTime.UtcNow + options.StartTimeout;
            while (DateTime.UtcNow < deadline)
            {
                var discovery = BridgeDiscovery.ReadDiscoveryFile(options.DataDir);
                if (discovery != null) return discovery;
                await Task.Delay(250);
            }
            // The deadline passed without a discovery file, so the caller answers locally.
            return null;
        }

        private static string Result(JToken id, JToken result)
        {
            return new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = result }.ToString(Formatting.None);
        }

        private static string Error(JToken id, int code, string message)
        {
            return new JObject
            {
                ["jsonrpc"] = "2.0",
                ["id"] = id ?? JValue.CreateNull(),
                ["error"] = new JObject { ["code"] = code, ["message"] = message }
            }.ToString(Formatting.None);
        }
    }
}
