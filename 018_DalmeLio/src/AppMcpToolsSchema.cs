using Newtonsoft.Json.Linq;

/// <summary>
/// The app's tool list for the stdio proxy to answer with while the app itself does not run.
/// </summary>
internal static class AppMcpToolsSchema
{
    public static JArray FromKnownSchema()
    {
        return McpTools.BuildToolList();
    }
}
