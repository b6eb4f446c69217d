namespace DalmeLio.Browser.Models
{
    /// <summary>
    /// The key a browser listing is sorted by (folders always come first).
    /// </summary>
    public enum SortingType
    {
        Name,
        Modification,
        Type,
        Size,
        Creation
    }
}
