// Stub: a small replacement for MediatR.Contracts 1.0.1, the contracts that MediatR 11.1.0 is
// built against (only 2.0.1 is served here, where IRequest no longer is an IRequest<Unit>).
using System;
using System.Threading.Tasks;

namespace MediatR
{
    public interface IBaseRequest
    {
    }

    public interface IRequest<out TResponse> : IBaseRequest
    {
    }

    public interface IRequest : IRequest<Unit>
    {
    }

    public interface INotification
    {
    }

    public interface IStreamRequest<out TResponse>
    {
    }

    public readonly struct Unit : IEquatable<Unit>, IComparable<Unit>, IComparable
    {
        public static readonly Unit Value = new Unit();

        public static Task<Unit> Task { get; } = System.Threading.Tasks.Task.FromResult(Value);

        public int CompareTo(Unit other) => 0;

        int IComparable.CompareTo(object obj) => 0;

        public override int GetHashCode() => 0;

        public bool Equals(Unit other) => true;

        public override bool Equals(object obj) => obj is Unit;

        public static bool operator ==(Unit first, Unit second) => true;

        public static bool operator !=(Unit first, Unit second) => false;

        public override string ToString() => "()";
    }
}
