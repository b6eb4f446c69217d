/// <summary>
/// How an MCP client is connected to the bridge (IntegrationInfo.Kind): its config file is written for it, the
/// user runs a command line, or the user follows manual steps. The connect dialog calls the first two
/// Automatic and Command.
/// </summary>
public enum McpClientSetupKind
{
    ConfigFile,
    CommandLine,
    Manual,
    Automatic = ConfigFile,
    Command = CommandLine
}
