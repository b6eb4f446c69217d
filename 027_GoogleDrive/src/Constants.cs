namespace GoogleDrive
{
    /// <summary>
    /// MIME types, request pieces and headers of the Drive API used by the entries and the
    /// transfer API.
    /// </summary>
    internal static class Constants
    {
        public const string MimeTypeFolder = "application/vnd.google-apps.folder";

        /// <summary>Start of the MIME types of Google Docs, Sheets, Slides, ...</summary>
        public const string MimePrefixApps = "application/vnd.google-apps.";

        /// <summary>Base of a file's address: {Url}{id}?alt=media reads its content.</summary>
        public static string Url => Endpoints.ApiUrl + "files/";

        /// <summary>Upload address of a resumable (chunked) upload session.</summary>
        public static string ResumableUploadUrl => Endpoints.UploadUrl + "?uploadType=resumable";

        /// <summary>Upload address of a one-request upload: metadata part, then content part.</summary>
        public static string MultipartUploadUrl => Endpoints.UploadUrl + "?uploadType=multipart";

        /// <summary>HTTP method of the simple upload.</summary>
        public const string UploadType = "POST";

        public const string Post = "POST";
        public const string Put = "PUT";
        public const string ReqTypeJson = "application/json; charset=UTF-8";

        public const string HdrXUploadContentType = "X-Upload-Content-Type";
        public const string HdrXUploadContentLength = "X-Upload-Content-Length";
        public const string HdrLocation = "Location";
        public const string HdrContentLength = "Content-Length";
        public const string HdrContentRange = "Content-Range";
        public const string HdrContentType = "Content-Type";
        public const string HdrRange = "Range";
        public const string ContentLenZero = "0";
        public const string Bytes = "bytes";

        /// <summary>Status of a resumable upload that expects more bytes ("308 Resume Incomplete").</summary>
        public const int ResumeIncomplete = 308;
    }
}
