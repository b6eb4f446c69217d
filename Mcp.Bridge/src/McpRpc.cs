/*
 * Parses one JSON-RPC request, checks it and dispatches it by method, returning each answer as a
 * compact JSON string. The checks run in a fixed order: unparsable text, then a missing method,
 * then a notification, then the host being turned off. Because of that order, a notification gets
 * no reply even while the server is off. Tool results are wrapped as MCP text content. Exceptions
 * from the tool set are logged and become internal-error replies.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mcp.Bridge
{
    /// <summary>
    /// The Model Context Protocol over JSON-RPC 2.0: initialize, ping, tools/list and tools/call,
    /// answered from the program's tool set. A notification gets no answer (null).
    /// </summary>
    public class McpRpc
    {
        /// <summary>
        /// The protocol revision sent in initialize replies, both here and by the stdio proxy when
        /// it answers on its own.
        /// </summary>
        public const string ProtocolVersion = "2024-11-05";
        private readonly IMcpHost _host;
        private readonly IMcpToolSet _tools;

        public McpRpc(IMcpHost host, IMcpToolSet tools)
        {
            _host = host;
            _tools = tools;
        }

        public async Task<string> Handle(string requestJson)
        {
            JObject request;
            try
            {
                // A null request is parsed as empty text, so it ends as a parse-error reply.
                request = JObject.Parse(requestJson ?? "");
            }
            catch (JsonException)
            {
                // No id can be known before parsing succeeds, so this reply carries a null id.
                return Error(null, -32700, "Parse error");
            }

            var id = request["id"];
            var method = (string)request["method"];
            if (method == null)
                return Error(id, -32600, "Invalid request");
            if (id == null)
                return null;                                    // a notification, e.g. notifications/initialized
            // This check comes after the notification test, so only requests with an id are told
            // the server is off; -32001 lies in JSON-RPC's implementation-defined server error
            // range.
            if (!_host.Enabled)
                return Error(id, -32001, "The tool server is turned off in the program's settings");

            try
            {
                switch (method)
                {
                    case "initialize":
                        return Result(id, new JObject
                        {
                            ["protocolVersion"] = ProtocolVersion,
                            ["capabilities"] = new JObject { ["tools"] = new JObject() },
                            ["serverInfo"] = new JObject { ["name"] = _host.ServerName, ["version"] = _host.AppVersion }
                        });
                    case "ping":
                        return Result(id, new JObject());
                    case "tools/list":
                        return Result(id, new JObject { ["tools"] = _tools.Schemas });
                    case "tools/call":
                        var name = (string)request["params"]?["name"];
                        if (string.IsNullOrEmpty(name))
                            return Error(id, -32602, "Missing tool name");
                        // A missing arguments member is sent to the tool as an empty object.
                        var result = await _tools.Invoke(name, request["params"]?["arguments"] ?? new JObject());
                        // The tool's envelope goes back as one indented text item. isError is set
                        // only when the result has an "ok" member that is not true, so a null
                        // result or one without "ok" is not flagged.
                        return Result(id, new JObject
                        {
                            ["content"] = new JArray(new JObject { ["type"] = "text", ["text"] = result?.ToString(Formatting.Indented) ?? "null" }),
                            ["isError"] = result != null && result["ok"] != null && !McpEnvelope.IsOk(result)
                        });
                    default:
                        return Error(id, -32601, "Method not found: " + method);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the tool set or the host becomes a -32603 reply carrying the
                // exception message, after it is logged with the method name.
                _host.Log("MCP request failed: " + method, ex);
                return Error(id, -32603, ex.Message);
            }
        }

        private static string Result(JToken id, JToken result)
        {
            // Here id is never null, because notifications have already returned before any result
            // is built.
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
