namespace DalmeLio.Core.Models
{
    /// <summary>
    /// A folder handed to a connection manager by a loader that lists several folders at once;
    /// null stands for the top of the account.
    /// </summary>
    public class DirectoryEntry
    {
        public DirectoryEntry(FileEntryBase folder)
        {
            Folder = folder;
        }

        public FileEntryBase Folder { get; }
    }
}
