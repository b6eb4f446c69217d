/*
 * Exposes the app's MCP tools as one shared tool set, rebuilding the schema list on every read and
 * passing calls by name to McpTools.
 */
using System.Threading.Tasks;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;

#nullable enable
internal sealed class McpToolSet : IMcpToolSet
{
	public static readonly McpToolSet Instance = new McpToolSet();

	public JArray Schemas => McpTools.BuildToolList();

	private McpToolSet()
	{
	}

	public Task<JObject> Invoke(string name, JToken? args)
	{
		return McpTools.ExecuteToolAsync(name, args);
	}
}
