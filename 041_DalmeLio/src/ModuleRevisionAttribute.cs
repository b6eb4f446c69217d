/*
 * Module-level attribute that records a single integer revision and can be applied at most once
 * per module.
 */
using System;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
[Marker]
internal sealed class ModuleRevisionAttribute : Attribute
{
    public readonly int Revision;

    public ModuleRevisionAttribute(int revision)
    {
        Revision = revision;
    }
}
