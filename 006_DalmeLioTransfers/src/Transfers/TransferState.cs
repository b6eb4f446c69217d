namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// Life cycle of a whole transfer. A new transfer is NotStarted; Start moves it through
    /// Preparing (listing and space check), the optional Decrypting or DownloadingForCompression
    /// and Compressing phases, and Transferring, and it ends Completed, Cancelled or Failed.
    /// Completed is reached even when single items failed; FailedFilesCount tells them apart.
    /// The second group are other names the callers use for the same states.
    /// </summary>
    public enum TransferState
    {
        NotStarted,
        Scheduled,
        Preparing,
        Decrypting,
        DownloadingForCompression,
        Compressing,
        Transferring,
        Paused,
        Cancelling,
        Cancelled,
        Completed,
        CompletedWithLostFile,
        Failed,
        ReadyForRetry,

        Queued = Scheduled,
        CompressionDownloading = DownloadingForCompression,
        Compressing_Downloading = DownloadingForCompression,
        Stopped = Cancelled,
        Finished = Completed,
        Closed = Completed,
        Error = Failed,
        FinishedWithError = Failed,
        Invalid = Failed
    }
}
