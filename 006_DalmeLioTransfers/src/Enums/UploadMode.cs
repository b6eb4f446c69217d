namespace DalmeLio.Transfers.Enums
{
    /// <summary>
    /// Upload strategies, with two alias names for existing members.
    /// </summary>
    public enum UploadMode
    {
        Simple,
        Chunked,
        SimpleAndChunked,
        /// <summary>
        /// Aliases share values, so a stored value cannot show which name was used.
        /// </summary>
        ChunkedUpload = Chunked,
        Async = Simple
    }
}
