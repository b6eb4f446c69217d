namespace DalmeLio.Transfers.Enums
{
    /// <summary>
    /// Responses to a failed folder creation; ThrowError is the zero default.
    /// </summary>
    public enum FolderCreationErrorAction
    {
        ThrowError,
        Skip,
        Retry,
        Cancel,
        Unknown
    }
}
