using System;

/// <summary>
/// The provider code of an account type: the name of the plug-in assembly that exports it, which is
/// the key AccountsService files the plug-in's exported types under.
/// </summary>
internal static class ProviderTypeExtensions
{
    public static string GetCode(this Type accountType)
    {
        return accountType.Assembly.GetName().Name;
    }
}
