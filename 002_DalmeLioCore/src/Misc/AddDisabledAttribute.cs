using System;

namespace DalmeLio.Core.Misc
{
    /// <summary>
    /// Marks an account type that the add-account wizard does not offer (existing accounts of the
    /// type still work).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AddDisabledAttribute : Attribute
    {
    }
}
