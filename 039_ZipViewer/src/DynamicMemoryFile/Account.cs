using DalmeLio.Core.Base;

namespace DynamicMemoryFile
{
    /// <summary>
    /// A temporary account over a tree of entries held in memory (an archive's index); it is never
    /// saved and has no server behind it.
    /// </summary>
    public class Account : AccountBase
    {
        public override string ProviderDisplayName => "DynamicMemoryFile";

        /// <summary>
        /// The top folder of the tree.
        /// </summary>
        public FileEntry Root { get; set; }
    }
}
