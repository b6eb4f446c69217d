/*
 * Exposes tool execution over HTTP in two ways. GET /status and POST /tool/{name} run one named
 * tool through Rest, which awaits McpTools.ExecuteToolAsync and writes its result as indented
 * JSON. POST /rpc hands the raw request body to a shared McpRpc and writes back whatever text it
 * returns. Every route checks McpBridgeHost.IsRequestAuthorized before doing any work and answers
 * with an unauthorized error otherwise.
 */
using System;
using System.Threading.Tasks;
using Mcp.Bridge;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalroRel.HttpServer;

namespace DalmeLio.Services.HttpHandlers;

internal class McpHttpController : IHttpController
{
    private static McpRpc _protocol;

    public McpHttpController()
    {
    }

    public string HttpRequestHandlerId => "McpHttpController";

    private static McpRpc Protocol
    {
        // Built on first access and kept in a static field, so all controller instances share one
        // McpRpc.
        get { return _protocol ??= new McpRpc(McpEnvironment.Host, McpToolSet.Instance); }
    }

    public Task LogRequestError(Exception exception)
    {
        ErrorLogger.WriteErrorLog("MCP endpoint error", exception);
        return Task.CompletedTask;
    }

    [HttpMethod("GET", "/status")]
    public Task Status(HttpRequestArgs args)
    {
        return Rest(args, "app_info", new JObject());
    }

    [HttpMethod("POST", "/tool/{name}")]
    public Task InvokeTool(HttpRequestArgs args)
    {
        // The tool name comes from the {name} route segment; a blank body becomes an empty
        // argument object.
        return Rest(args, args.Request.BoundVariables["name"], Body(args));
    }

    [HttpMethod("POST", "/rpc")]
    public async Task Rpc(HttpRequestArgs args)
    {
        if (!McpBridgeHost.IsRequestAuthorized(args)) {
            McpBridgeHost.WriteError(args, "unauthorized", null);
            return;
        }
        string body = args.Request.GetContentBody();
        string response = await Protocol.Handle(body);
        // A null reply from Handle is sent as an empty body rather than failing.
        args.Response.WriteString(response ?? string.Empty, "application/json");
    }

    private static async Task Rest(HttpRequestArgs args, string tool, JObject arguments)
    {
        if (!McpBridgeHost.IsRequestAuthorized(args)) {
            McpBridgeHost.WriteError(args, "unauthorized", null);
            return;
        }
        try {
            JObject result = await McpTools.ExecuteToolAsync(tool, arguments);
            McpBridgeHost.WriteJson(args, result.ToString(Formatting.Indented));
        } catch (Exception e) {
            ErrorLogger.WriteErrorLog("MCP tool failed: " + tool, e);
            McpBridgeHost.WriteError(args, "tool_failed", e.Message);
        }
    }

    private static JObject Body(HttpRequestArgs args)
    {
        try {
            string text = args.Request.GetContentBody();
            // Any parse failure, including JSON that is valid but not an object, lands in the
            // catch and yields an empty object.
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        } catch (Exception) {
            return new JObject();
        }
    }
}
