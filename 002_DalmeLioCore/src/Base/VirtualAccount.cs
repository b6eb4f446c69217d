namespace DalmeLio.Core.Base
{
    /// <summary>
    /// The account of entries that belong to no storage (the list of accounts itself): no stored
    /// account has this ID.
    /// </summary>
    public static class VirtualAccount
    {
        public const int AccountId = 0;
    }
}
