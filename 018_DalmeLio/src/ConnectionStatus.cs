/// <summary>
/// Result of connecting an MCP client (McpConfigEditResult): not connected yet, connected, connected with a warning,
/// or failed.
/// </summary>
public enum ConnectionStatus
{
    Disconnected,
    Success,
    Warning,
    Error
}
