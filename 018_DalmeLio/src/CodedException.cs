/*
 * Defines an exception that carries a string code with its message, and a MediatR notification
 * that holds a mutable integer count through get and set methods.
 */
using MediatR;

internal sealed class CodedException : System.Exception
{
    private readonly string _code;

    public CodedException(string code, string message) : base(message)
    {
        _code = code;
    }

    public string Code { get { return _code; } }
}

internal sealed class RefreshNotification : INotification
{
    private int _count;

    public int GetCount()
    {
        return _count;
    }

    public void SetCount(int count)
    {
        _count = count;
    }
}
