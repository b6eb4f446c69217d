/*
 * Holds a connection provider's name, host, optional SSL flag and optional port. The setters only
 * store the value and raise no change notification.
 */
using GalaSoft.MvvmLight;

public sealed class ConnectionProfileViewModel : ViewModelBase
{
    private string _providerName;
    private string _host;
    private bool? _isSSL;
    private int? _port;

    public ConnectionProfileViewModel()
    {
    }

    public string ProviderName
    {
        get => _providerName;
        set => _providerName = value;
    }

    public string Host
    {
        get => _host;
        set => _host = value;
    }

    public bool? IsSsl
    {
        get => _isSSL;
        set => _isSSL = value;
    }

    public int? Port
    {
        get => _port;
        set => _port = value;
    }

    /// <summary>
    /// Uses ProviderName as the display text. It is null until it is set.
    /// </summary>
    public override string ToString()
    {
        return ProviderName;
    }
}
