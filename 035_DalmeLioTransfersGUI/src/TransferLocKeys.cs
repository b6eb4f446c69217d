namespace DalmeLio.Transfers.GUI
{
    /// <summary>
    /// Localization keys of the transfer window (looked up with Loc.Get).
    /// </summary>
    internal static class TransferLocKeys
    {
        public const string CheckingContacts = nameof(CheckingContacts);
        public const string VirtualDownloadToArchiveFolder = nameof(VirtualDownloadToArchiveFolder);
    }
}
