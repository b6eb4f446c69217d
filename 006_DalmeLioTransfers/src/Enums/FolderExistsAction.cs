namespace DalmeLio.Transfers.Enums
{
    /// <summary>
    /// Merge is the only member, so it is also the default value.
    /// </summary>
    public enum FolderExistsAction
    {
        Merge
    }
}
