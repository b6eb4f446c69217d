using DalmeLio.Core.Models;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.Transfers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalmeLio.BackupSync.ScheduledTransfer.Jobs
{
    /// <summary>
    /// Conflict policy for an unattended scheduled transfer: there is no user
    /// present, so instead of prompting, the single <see cref="OnTargetFileExistsAction"/>
    /// chosen at setup is applied to every file that already exists at the
    /// destination, and counted so the run can report how many it had to leave.
    /// <para>
    /// Never cancels and never fails the run on files it can simply not do
    /// anything with: skipping reports how many were left alone, replacing
    /// reports how many were overwritten. A hard failure is still reserved for
    /// a run that cannot proceed at all, such as no free space.
    /// </para>
    /// </summary>
    public sealed class ScheduledTransferConflictResolver : ITransferConflictResolver
    {
        /// <summary>
        /// Caps only the name list. The counters keep counting past this.
        /// </summary>
        private const int MaxSkippedNames = 50;

        private readonly OnTargetFileExistsAction _onExists;

        /// <summary>
        /// Names of the files a run set to Skip left down at the destination,
        /// capped at <see cref="MaxSkippedNames"/> so the per-run log that
        /// carries them stays small. <see cref="SkippedExistingCount"/> is
        /// uncapped, so a capped list never misreports the total.
        /// </summary>
        public List<string> SkippedFileNames { get; } = new List<string>();

        public ScheduledTransferConflictResolver(OnTargetFileExistsAction onExists)
        {
            _onExists = onExists;
        }

        /// <summary>Existing files overwritten under <see cref="OnTargetFileExistsAction.Replace"/>.</summary>
        public int ReplacedCount { get; private set; }

        /// <summary>Existing files left untouched under <see cref="OnTargetFileExistsAction.Skip"/>.</summary>
        public int SkippedExistingCount { get; private set; }

        public Task<FileExistsAction> ResolveFileExists(FileEntryBase file, FileEntryBase existingFile)
        {
            // Any setting other than Skip is treated as Replace.
            if (_onExists == OnTargetFileExistsAction.Skip)
            {
                SkippedExistingCount++;
                // The existing file's name is preferred. Entries with no name are counted but not
                // listed.
                AddSkipped(existingFile?.Name ?? file?.Name);
                return Task.FromResult(FileExistsAction.Skip);
            }

            ReplacedCount++;
            return Task.FromResult(FileExistsAction.Replace);
        }

        public Task<FolderCreationErrorAction> ResolveFolderCreationError(FileEntryBase folder, Exception ex)
        {
            // A folder that cannot be created, or a lack of free space, cancels the whole run
            // because nobody is there to decide.
            return Task.FromResult(FolderCreationErrorAction.Cancel);
        }

        public Task<NotEnoughSpaceAction> ResolveNotEnoughSpace(FreeSpaceChecker freeSpaceChecker, long bytesNeeded, FileEntryBase destinationFolder)
        {
            return Task.FromResult(NotEnoughSpaceAction.Cancel);
        }

        private void AddSkipped(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;
            if (SkippedFileNames.Count < MaxSkippedNames)
                SkippedFileNames.Add(name);
        }
    }
}
