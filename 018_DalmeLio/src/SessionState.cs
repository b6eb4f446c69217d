/// <summary>
/// Mutable per-connection state without synchronization.
/// </summary>
internal sealed class SessionState
{
    private ConnectionStatus _status;
    private string _currentPath;
    private string _displayName;

    public ConnectionStatus GetStatus()
    {
        return _status;
    }

    public void SetStatus(ConnectionStatus status)
    {
        _status = status;
    }

    public string GetCurrentPath()
    {
        return _currentPath;
    }

    public void SetCurrentPath(string currentPath)
    {
        _currentPath = currentPath;
    }

    public string GetDisplayName()
    {
        return _displayName;
    }

    public void SetDisplayName(string displayName)
    {
        _displayName = displayName;
    }

    /// <summary>
    /// Every status except Disconnected counts as active, including transitional ones.
    /// </summary>
    public bool IsActive()
    {
        return GetStatus() != ConnectionStatus.Disconnected;
    }
}
