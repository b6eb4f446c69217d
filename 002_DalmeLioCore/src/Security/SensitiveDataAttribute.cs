using System;

namespace DalmeLio.Core.Security
{
    /// <summary>
    /// Marks a property whose value is a secret (password, token, key).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class SensitiveDataAttribute : Attribute
    {
    }
}
