namespace DalmeLio.Transfers.Enums
{
    /// <summary>
    /// Per-item transfer states; default(ItemTransferState) is Pending.
    /// </summary>
    public enum ItemTransferState
    {
        Pending,
        Completed,
        Active,
        Failed
    }
}
