namespace DalmeLio.Core.Localization
{
    /// <summary>
    /// Names of localized strings (the key is the name, looked up with Loc.Get), and a few fixed
    /// texts that go with them. Partial: each part of the program adds the keys it uses.
    /// </summary>
    public static partial class LocKeys
    {
    }
}
