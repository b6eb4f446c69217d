/*
 * Attaches a byte array to a code element. The one-byte constructor wraps its value in a
 * one-element array, and the other constructor stores the given array reference.
 */
using System;

[Marker]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
internal sealed class TagAttribute : Attribute
{
    public readonly byte[] Payload;

    public TagAttribute(byte value)
    {
        Payload = new byte[]{value};
    }

    public TagAttribute(byte[] value)
    {
        Payload = value;
    }
}
