using System.Threading.Tasks;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.GUI;
using DalmeLio.Transfers.Transfers;
using NeatView.Controls;

namespace DalmeLio.Apps
{
    /// <summary>
    /// Resolver for saving an edited file back to where it came from: the file there is the one
    /// being replaced, so it is overwritten without asking. Other problems are asked about as in
    /// any transfer.
    /// </summary>
    public class OverwriteConflictResolver : DialogResolver
    {
        public OverwriteConflictResolver(SubDialogOverlay dialog, Transfer transfer)
            : base(dialog, transfer)
        {
        }

        public override Task<FileExistsAction> ResolveFileExists(FileEntryBase file, FileEntryBase existingFile)
        {
            return Task.FromResult(FileExistsAction.Overwrite);
        }
    }
}
