using System;
using System.Threading.Tasks;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// The resolver a transfer hands to its processors: it passes every question to the resolver
    /// set on the transfer (DefaultResolver when none) and acts on the answers that concern the
    /// whole transfer: Cancel on a folder error stops it, and the last free-space answer is kept
    /// so that Retry can check again.
    /// </summary>
    internal sealed class ResolverRelay : ITransferConflictResolver, ITransferUserPrompt
    {
        private static readonly ITransferConflictResolver Default = new DefaultResolver();

        private readonly Transfer _transfer;
        private volatile ITransferConflictResolver _inner;

        public ResolverRelay(Transfer transfer)
        {
            _transfer = transfer;
        }

        public ITransferConflictResolver Inner
        {
            get => _inner;
            set => _inner = value;
        }

        private ITransferConflictResolver Effective => _inner ?? Default;

        public NotEnoughSpaceAction? LastSpaceAnswer { get; set; }

        public bool IsWaitingForUser => _inner is ITransferUserPrompt prompt && prompt.IsWaitingForUser;

        public void DismissPrompt()
        {
            if (_inner is ITransferUserPrompt prompt)
                prompt.DismissPrompt();
        }

        public Task<FileExistsAction> ResolveFileExists(FileEntryBase file, FileEntryBase existingFile)
        {
            return Effective.ResolveFileExists(file, existingFile);
        }

        public async Task<FolderCreationErrorAction> ResolveFolderCreationError(FileEntryBase folder, Exception ex)
        {
            var answer = await Effective.ResolveFolderCreationError(folder, ex).ConfigureAwait(false);
            if (answer == FolderCreationErrorAction.Cancel)
                _transfer.Stop();
            return answer;
        }

        public async Task<NotEnoughSpaceAction> ResolveNotEnoughSpace(FreeSpaceChecker freeSpaceChecker, long bytesNeeded, FileEntryBase destinationFolder)
        {
            var answer = await Effective.ResolveNotEnoughSpace(freeSpaceChecker, bytesNeeded, destinationFolder).ConfigureAwait(false);
            LastSpaceAnswer = answer;
            return answer;
        }
    }
}
