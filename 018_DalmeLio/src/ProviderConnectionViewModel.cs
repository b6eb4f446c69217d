/*
 * Holds a provider connection's name, host, SSL flag and port as plain properties, where null in
 * IsSsl or Port means no value was set. ToString returns the provider name, so controls that
 * display items by ToString show that name.
 */
using GalaSoft.MvvmLight;

public sealed class ProviderConnectionViewModel : ViewModelBase
{
    private string providerName;
    private string host;
    private bool? isSsl;
    private int? port;

    public ProviderConnectionViewModel()
    {
    }

    public string ProviderName
    {
        get => providerName;
        set => providerName = value;
    }

    public string Host
    {
        get => host;
        set => host = value;
    }

    public bool? IsSsl
    {
        get => isSsl;
        set => isSsl = value;
    }

    public int? Port
    {
        get => port;
        set => port = value;
    }

    public override string ToString()
    {
        return ProviderName;
    }
}
