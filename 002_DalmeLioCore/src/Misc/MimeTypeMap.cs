namespace DalmeLio.Core.Misc
{
    /// <summary>
    /// Maps file extensions (with or without the dot) to MIME types and back.
    /// </summary>
    public static class MimeTypeMap
    {
        public const string DefaultMimeType = "application/octet-stream";

        public static string GetMimeType(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return DefaultMimeType;

            return MimeTypes.GetMimeType("file." + extension.TrimStart('.'));
        }

        /// <summary>
        /// The extension with its dot, or an empty string for an unknown type.
        /// </summary>
        public static string GetExtension(string mimeType)
        {
            foreach (var extension in MimeTypes.GetMimeTypeExtensions(mimeType))
                return "." + extension;

            return string.Empty;
        }
    }
}
