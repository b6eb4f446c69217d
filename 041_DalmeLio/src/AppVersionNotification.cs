/*
 * Carries an application version string as a MediatR notification for publishing to handlers.
 */
using MediatR;

public sealed class AppVersionNotification : INotification
{
    private readonly string _version;

    public AppVersionNotification(string version)
    {
        _version = version;
    }

    public string Version => _version;
}
