/*
 * Defines a MediatR notification that carries no data.
 */
using MediatR;

public sealed class EmptyNotification : INotification
{
}
