/*
 * MediatR notification that carries one mutable integer through get and set methods.
 */
using MediatR;

internal sealed class ValueNotification : INotification
{
    private int value;

    public int GetValue()
    {
        return value;
    }

    public void SetValue(int newValue)
    {
        value = newValue;
    }
}
