namespace DalmeLio.Transfers.GUI
{
    internal static class Constants
    {
        /// <summary>
        /// A local drive's entry is named like "C:"; the transfer window shows it as "C:/".
        /// </summary>
        public const string SourcePathNameSuffix = ":";
        public const string SourcePathPrefixLeft = "";
        public const string SourcePathSuffixRight = ":/";
    }
}
