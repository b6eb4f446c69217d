/*
 * Exercises the MCP bridge with an in-memory host and a one-tool set. McpRpc takes raw JSON-RPC
 * text and returns the reply as text, or null for a notification, and each check parses that reply
 * for a result or an error code. The second test covers BridgeDiscovery, whose token holds across
 * a new instance over the same host but not across rotation. It then runs McpStdioProxy over a
 * string reader and writer, pointed at the same DataDir, so that tools/list can be answered from
 * the cache WriteToolsCache wrote there.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DalmeLio.Tests
{
    public class McpBridgeTests
    {
        /// <summary>
        /// Each instance gets its own temp DataDir, and Enabled is the one setting the test flips
        /// to make the RPC refuse calls.
        /// </summary>
        private sealed class Host : IMcpHost
        {
            public string DataDir { get; } = ContainerFixture.TempFolder("mcp");
            public string AppVersion => "1.2.3";
            public string ServerName => "DalmeLio";
            public bool Enabled { get; set; } = true;
            public bool WriteEnabled => false;
            public bool AutomationEnabled => false;
            public void Log(string message, Exception ex = null) { }
        }

        /// <summary>
        /// The name "echo" answers with an Ok envelope around its arguments and any other name with
        /// a Fail envelope, so both result paths of tools/call are reachable.
        /// </summary>
        private sealed class Tools : IMcpToolSet
        {
            public JArray Schemas => new JArray(new JObject { ["name"] = "echo" });

            public Task<JObject> Invoke(string name, JToken args) =>
                Task.FromResult(name == "echo" ? McpEnvelope.Ok(args) : McpEnvelope.Fail("unknown_tool", name));
        }

        /// <summary>
        /// Only for requests that get a reply; notifications are checked through Handle directly,
        /// since there is no text to parse.
        /// </summary>
        private static async Task<JObject> Call(McpRpc rpc, string json) => JObject.Parse(await rpc.Handle(json));

        [Fact]
        public async Task Json_rpc_lists_and_calls_tools_and_reports_errors()
        {
            var host = new Host();
            var rpc = new McpRpc(host, new Tools());

            var init = await Call(rpc, "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"initialize\",\"params\":{}}");
            Assert.Equal("DalmeLio", (string)init["result"]["serverInfo"]["name"]);
            // The message has no id, so the expected answer is null rather than a response object.
            Assert.Null(await rpc.Handle("{\"jsonrpc\":\"2.0\",\"method\":\"notifications/initialized\"}"));
            Assert.Equal("echo", (string)(await Call(rpc, "{\"id\":2,\"method\":\"tools/list\"}"))["result"]["tools"][0]["name"]);

            var ok = await Call(rpc, "{\"id\":3,\"method\":\"tools/call\",\"params\":{\"name\":\"echo\",\"arguments\":{\"path\":\"/a\"}}}");
            Assert.False((bool)ok["result"]["isError"]);
            // The tool's envelope travels as JSON text inside content[0].text, so it is parsed a
            // second time to reach data.path.
            Assert.Equal("/a", (string)JObject.Parse((string)ok["result"]["content"][0]["text"])["data"]["path"]);
            // An unknown tool name still comes back as a result, with isError set, rather than as
            // a JSON-RPC error.
            var failed = await Call(rpc, "{\"id\":4,\"method\":\"tools/call\",\"params\":{\"name\":\"nope\"}}");
            Assert.True((bool)failed["result"]["isError"]);

            // -32601 is JSON-RPC's method-not-found code; resources/list is expected to get it.
            Assert.Equal(-32601, (int)(await Call(rpc, "{\"id\":5,\"method\":\"resources/list\"}"))["error"]["code"]);
            // -32700 is JSON-RPC's parse-error code for text that is not valid JSON.
            Assert.Equal(-32700, (int)(await Call(rpc, "{not json"))["error"]["code"]);
            // Once the host is disabled, a method that worked before is expected to fail with
            // -32001.
            host.Enabled = false;
            Assert.Equal(-32001, (int)(await Call(rpc, "{\"id\":6,\"method\":\"tools/list\"}"))["error"]["code"]);
        }

        [Fact]
        public async Task Discovery_token_authorizes_until_rotated_and_the_proxy_answers_from_the_tools_cache()
        {
            var host = new Host();
            var discovery = new BridgeDiscovery(host);
            var token = discovery.Token;
            Assert.True(discovery.IsAuthorized(token));
            Assert.Equal(token, new BridgeDiscovery(host).Token);   // kept across restarts
            // After rotation the old token no longer authorizes, and a null token is refused as
            // well.
            discovery.RotateToken();
            Assert.False(discovery.IsAuthorized(token));
            Assert.False(discovery.IsAuthorized(null));

            // No program running: tools/list comes from the cache the program wrote, other calls fail.
            discovery.WriteToolsCache(new Tools());
            // Two requests, one per line; the proxy is expected to write one reply line for each,
            // in order.
            var output = new StringWriter();
            await McpStdioProxy.Run(new McpStdioProxy.ProxyOptions { DataDir = host.DataDir, ServerName = "DalmeLio" },
                new StringReader("{\"id\":1,\"method\":\"tools/list\"}\n{\"id\":2,\"method\":\"tools/call\",\"params\":{\"name\":\"echo\"}}\n"), output);
            // RemoveEmptyEntries drops the empty piece after the final newline.
            var lines = output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("echo", (string)JObject.Parse(lines[0])["result"]["tools"][0]["name"]);
            // The cache only answers tools/list, so the call is expected to get -32002 instead of
            // a result.
            Assert.Equal(-32002, (int)JObject.Parse(lines[1])["error"]["code"]);
        }
    }
}
