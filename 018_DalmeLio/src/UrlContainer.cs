/// <summary>
/// Holds one settable URL string; nothing validates or normalizes it.
/// </summary>
public sealed class UrlContainer
{
    public string Url { get; set; }
}
