using DalmeLio.Core.Models.Compression;
using DalmeLio.Transfers.Transfers;

internal static partial class ArchiveTransferHelper
{
    private sealed partial class ArchiveOptions
    {
        /// <summary>
        /// Makes the transfer pack what it copies into the archive (Transfer.EnableCompression).
        /// </summary>
        public void ConfigureTransfer(Transfer transfer)
        {
            transfer.EnableCompression(ArchiveName, CompressionOptions);
        }
    }
}

/// <summary>
/// Values of CompressionSettings.ProtectionLevel (the AES key size, Compressor.AesKeySize): None writes an unencrypted archive.
/// </summary>
internal static class CompressionProtectionLevel
{
    public const int None = 0;
}
