namespace DalmeLio.Transfers.Enums
{
    /// <summary>
    /// Kinds of transfer operation; Copy is the zero default.
    /// </summary>
    public enum TransferType
    {
        Copy,
        Move,
        Backup,
        CloudSync,
        Download,
        Upload
    }
}
