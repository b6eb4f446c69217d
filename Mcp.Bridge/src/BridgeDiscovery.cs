using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mcp.Bridge
{
    /// <summary>
    /// How a tool client finds the running program: the discovery file in the data folder names
    /// the local server and the token that its requests carry; the tools cache lets the stdio
    /// proxy list the tools while the program is not running.
    /// </summary>
    public class BridgeDiscovery
    {
        public const string DiscoveryFileName = "mcp-discovery.json";
        public const string ToolsCacheFileName = "mcp-tools.json";
        private const string TokenFileName = "mcp-token";
        private readonly IMcpHost _host;
        private string _token;

        public BridgeDiscovery(IMcpHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Kept in the data folder so that it outlives a restart; made on first use.
        /// </summary>
        public string Token
        {
            get
            {
                if (_token != null) return _token;
                var path = Path.Combine(_host.DataDir, TokenFileName);
                _token = File.Exists(path) ? File.ReadAllText(path).Trim() : null;
                if (string.IsNullOrEmpty(_token)) RotateToken();
                return _token;
            }
        }

        public void RotateToken()
        {
            _token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            Directory.CreateDirectory(_host.DataDir);
            File.WriteAllText(Path.Combine(_host.DataDir, TokenFileName), _token);
        }

        public bool IsAuthorized(string token)
        {
            if (string.IsNullOrEmpty(token)) return false;
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(token), Encoding.UTF8.GetBytes(Token));
        }

        public void WriteDiscoveryFile(int port, string url, string rpcPath, string instanceName)
        {
            var discovery = new JObject
            {
                ["serverName"] = _host.ServerName,
                ["appVersion"] = _host.AppVersion,
                ["port"] = port,
                ["url"] = url,
                ["rpcPath"] = rpcPath,
                ["instance"] = instanceName,
                ["token"] = Token,
                ["pid"] = Environment.ProcessId,
                ["writeEnabled"] = _host.WriteEnabled,
                ["automationEnabled"] = _host.AutomationEnabled
            };
            Write(DiscoveryFileName, discovery.ToString(Formatting.Indented));
        }

        public void WriteToolsCache(IMcpToolSet tools)
        {
            try
            {
                Write(ToolsCacheFileName, tools.Schemas.ToString(Formatting.Indented));
            }
            catch (Exception ex)
            {
                _host.Log("Could not write the MCP tools cache", ex);
            }
        }

        public void DeleteDiscoveryFile()
        {
            var path = Path.Combine(_host.DataDir, DiscoveryFileName);
            if (File.Exists(path)) File.Delete(path);
        }

        /// <summary>
        /// The discovery file of a program that is still running, else null.
        /// </summary>
        public static JObject ReadDiscoveryFile(string dataDir)
        {
            try
            {
                var discovery = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, DiscoveryFileName)));
                var pid = (int?)discovery["pid"];
                if (pid.HasValue)
                {
                    using (var process = Process.GetProcessById(pid.Value))
                        if (process.HasExited) return null;
                }
                return discovery;
            }
            catch (Exception)
            {
                // No file, a broken one, or its process is gone.
                return null;
            }
        }

        private void Write(string fileName, string text)
        {
            Directory.CreateDirectory(_host.DataDir);
            var path = Path.Combine(_host.DataDir, fileName);
            File.WriteAllText(path + ".tmp", text);
            File.Move(path + ".tmp", path, true);
        }
    }
}
