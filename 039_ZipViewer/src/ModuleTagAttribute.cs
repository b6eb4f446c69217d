/*
 * Attribute that holds one integer tag; it may be applied once per module and is not inherited.
 */
using System;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
sealed class ModuleTagAttribute : Attribute
{
    public readonly int Tag;
    public ModuleTagAttribute(int tag)
    {
        this.Tag = tag;
    }
}
