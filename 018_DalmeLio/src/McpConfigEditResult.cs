/// <summary>
/// Result of adding or removing the bridge entry in an MCP client's config file: the status, the message to
/// show and the path of the backup copy. Not synchronized.
/// </summary>
internal sealed class McpConfigEditResult
{
    private ConnectionStatus _status;
    private string _message;
    private string _backupPath;

    public ConnectionStatus GetStatus()
    {
        return _status;
    }

    public void SetStatus(ConnectionStatus status)
    {
        _status = status;
    }

    public string GetMessage()
    {
        return _message;
    }

    public void SetMessage(string message)
    {
        _message = message;
    }

    public string GetBackupPath()
    {
        return _backupPath;
    }

    public void SetBackupPath(string backupPath)
    {
        _backupPath = backupPath;
    }

    /// <summary>
    /// Every status except Disconnected counts as active, including transitional ones.
    /// </summary>
    public bool IsActive()
    {
        return GetStatus() != ConnectionStatus.Disconnected;
    }
}
