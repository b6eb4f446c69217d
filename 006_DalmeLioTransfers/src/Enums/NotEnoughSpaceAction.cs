namespace DalmeLio.Transfers.Enums
{
    /// <summary>
    /// Responses when space runs out; Cancel is the zero default.
    /// </summary>
    public enum NotEnoughSpaceAction
    {
        Cancel,
        Continue,
        Retry
    }
}
