using DalmeLio.Core.Models;
using System.Threading.Tasks;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// Processes (creates) an item on the destination connection based on the passed info.
    /// </summary>
    public abstract class ItemProcessor
    {
        /// <summary>
        /// Creates the item inside destinationFolder and returns the created entry.
        /// </summary>
        public abstract Task<FileEntryBase> Process(TransferFile item, FileEntryBase destinationFolder);

        /// <summary>
        /// Called when the item already exists at the destination; returns the entry to use in its
        /// place.
        /// </summary>
        public abstract Task<FileEntryBase> ResolveItemExists(TransferFile item, FileEntryBase existingItem);
    }
}
