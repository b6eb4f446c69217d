/// <summary>
/// A mutable holder for a single URL string, which is null until assigned.
/// </summary>
public sealed class UrlSetting
{
    private string url;

    public UrlSetting()
    {
    }

    public string Url
    {
        get => this.url;
        set => this.url = value;
    }
}
