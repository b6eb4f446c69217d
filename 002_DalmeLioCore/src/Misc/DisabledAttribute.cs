/*
 * A marker attribute for classes only. GetTypesAssignableByType leaves out registrations whose
 * metadata holds a value equal to this type.
 */
using System;

namespace DalmeLio.Core.Misc
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DisabledAttribute : Attribute
    {
    }
}
