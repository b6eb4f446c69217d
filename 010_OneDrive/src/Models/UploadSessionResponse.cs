using System.Collections.Generic;

namespace OneDrive.Models
{
    /// <summary>
    /// An upload session: the URL chunks are sent to and the byte ranges still expected
    /// ("26-" or "26-99"). Member names follow the JSON keys.
    /// </summary>
    public class UploadSessionResponse
    {
        public string uploadUrl { get; set; }

        public List<string> nextExpectedRanges { get; set; }

        public string expirationDateTime { get; set; }
    }
}
