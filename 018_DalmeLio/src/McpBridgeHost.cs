/*
 * Keeps one lazily created bridge discovery for the host and routes discovery-file, token and HTTP
 * reply work through it. Publishing writes the HTTP server's port, the controller URL and the tool
 * cache, and rotating the token republishes so the file carries the new token.
 */
using System;

internal static class McpBridgeHost
{
    private static global::Mcp.Bridge.BridgeDiscovery _discovery;

    private static global::Mcp.Bridge.BridgeDiscovery GetDiscovery()
    {
        // The first call creates and caches the instance; later calls reuse it.
        return _discovery ?? (_discovery = new global::Mcp.Bridge.BridgeDiscovery(McpEnvironment.Host));
    }

    public static string GetToken()
    {
        return GetDiscovery().Token;
    }

    // Registers the live listener in the discovery file (the URL of the tool controller, whose routes
    // the proxy posts to) and refreshes the tool cache.
    public static void PublishDiscoveryFile()
    {
        // A server with no port yet writes 0, through GetValueOrDefault.
        GetDiscovery().WriteDiscoveryFile(RalroRel.HttpServer.HttpServer.Port.GetValueOrDefault(), RalroRel.HttpServer.HttpServer.Url + "/McpHttpController", StringTable.Lookup(-1905539755), null);
        GetDiscovery().WriteToolsCache((global::Mcp.Bridge.IMcpToolSet)McpToolSet.Instance);
    }

    public static void DeleteDiscoveryFile()
    {
        GetDiscovery().DeleteDiscoveryFile();
    }

    // Rotates the bearer token and republishes the discovery file.
    public static void RotateToken()
    {
        GetDiscovery().RotateToken();
        PublishDiscoveryFile();
    }

    public static bool IsRequestAuthorized(RalroRel.HttpServer.HttpRequestArgs request)
    {
        var header = System.Linq.Enumerable.FirstOrDefault<RalroRel.HttpServer.HttpHeader>(request.Request.Headers, h => string.Equals(h.Name, "X-Dalmelio-Token", StringComparison.OrdinalIgnoreCase));
        // A request without the header is refused before any token is compared.
        return header != null && GetDiscovery().IsAuthorized(header.Value);
    }

    public static void WriteJson(RalroRel.HttpServer.HttpRequestArgs request, object value)
    {
        // A string is sent as it is, taken as finished JSON; anything else is serialized indented.
        // WriteError relies on this by passing the envelope's text.
        string json = value as string ?? Newtonsoft.Json.JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.Indented);
        request.Response.WriteString(json, "application/json");
    }

    public static void WriteError(RalroRel.HttpServer.HttpRequestArgs request, string code, string message)
    {
        var envelope = global::Mcp.Bridge.McpEnvelope.Fail(code, message);
        WriteJson(request, envelope.ToString());
    }
}
