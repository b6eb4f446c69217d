namespace DalmeLio.Core.Search
{
    public enum EntryKind
    {
        Any,
        FilesOnly,
        FoldersOnly,
        /// <summary>
        /// File and Folder are aliases; ToString may give either name.
        /// </summary>
        File = FilesOnly,
        Folder = FoldersOnly
    }

    public enum SizeComparison
    {
        Any,
        GreaterThan,
        LessThan,
        Larger = GreaterThan,
        Smaller = LessThan
    }

    public enum DateComparison
    {
        Any,
        After,
        Before
    }
}
