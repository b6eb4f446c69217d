namespace DalmeLio.Core.Base
{
    /// <summary>
    /// Names of the built-in storage providers: the name shown for an account and the assembly its
    /// AccountBase type is loaded from.
    /// </summary>
    public static class AccountProviderNames
    {
        public const string LocalAccount = "LocalPC";

        public const string LocalAssembly = "LocalPC";

        public const string WebFileAssembly = "DalmeLio.Web";

        public const string DynamicFileAssembly = "DynamicMemoryFile";
    }
}
