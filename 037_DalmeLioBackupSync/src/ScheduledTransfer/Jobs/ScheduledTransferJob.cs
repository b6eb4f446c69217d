/*
 * Runs one scheduled transfer as a Quartz job. Execute loads the transfer by Id and skips it when
 * it is inactive or already processing. Otherwise, inside a lock taken for its Id, it calls
 * OnStart, ResolveTargetFolder and TransferData, and always ends with OnEnd. OnStart creates the
 * run record that later steps fill in through the shared fields, and any exception from these
 * steps marks that run Failed with its message. TransferData matches stored source items by name,
 * sets up either a zip or the existing-file policy, and records size, counts and final status.
 * Every step writes activity entries through Log, and progress text goes to the trigger and cache
 * services while the transfer runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DalmeLio.BackupSync.Extensions;
using DalmeLio.BackupSync.ScheduledTransfer.Services;
using DalmeLio.Core;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Compression;
using DalmeLio.Core.Services;
using DalmeLio.Models.Activity;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Requests.Services;
using DalmeLio.Transfers.EventArgs;
using DalmeLio.Transfers.Transfers;
using Quartz;
using Serilog;

namespace DalmeLio.BackupSync.ScheduledTransfer.Jobs
{
    public class ScheduledTransferJob : BaseScheduledJob<ScheduledTransferJobParameters>
    {
        private readonly IScheduledTransferService _scheduledTransferService;
        private readonly ITriggerService _triggerService;
        private readonly IActivityRequestsService _activityRequestsService;
        private readonly ICacheService _cacheService;

        private readonly ILogger _logger;

        /// <summary>
        /// Loaded at the start of Execute and shared by every later step; Log reads its Id and
        /// Name, so it must be set before any Log call.
        /// </summary>
        private ScheduledTransferItem _scheduledTransfer;
        /// <summary>
        /// Null until OnStart creates it. TransferData, the catch in Execute and OnEnd write the
        /// run's outcome into it, and Log adds its Id when present.
        /// </summary>
        private ScheduledTransferRun _scheduledTransferRun;

        public ScheduledTransferJob(
            IScheduledTransferService scheduledTransferService,
            ITriggerService triggerService,
            IActivityRequestsService activityRequestsService,
            ICacheService cacheService,
            ILogger logger)
        {
            _scheduledTransferService = scheduledTransferService;
            _triggerService = triggerService;
            _activityRequestsService = activityRequestsService;
            _cacheService = cacheService;
            _logger = logger;
        }

        protected override async Task Execute(ScheduledTransferJobParameters data, IJobExecutionContext context)
        {
            _scheduledTransfer = await _scheduledTransferService.Get(data.ScheduledTransferId);
            // An inactive transfer returns without any activity entry or run record.
            if (_scheduledTransfer.Status == ScheduledTransferStatus.Inactive)
            {
                return;
            }

            // OnStart stores Processing, so an execution arriving while another is still running
            // is logged as skipped; this entry has no run Id because the run field is still null.
            if (_scheduledTransfer.Status == ScheduledTransferStatus.Processing)
            {
                Log(ActivitySeverity.Informational, Loc.Get("Jobs.Log.Skipped"),
                    Loc.Get("Jobs.Log.Title.Skipped"));
                return;
            }

            // The status checks above run before the lock is taken; everything from OnStart
            // through OnEnd runs inside it.
            using (await SingleLock.LockAsync(_scheduledTransfer.Id))
            {
                try
                {
                    await OnStart();
                    var targetFolder = await ResolveTargetFolder();
                    await TransferData(targetFolder);
                }
                catch (Exception e)
                {
                    // Any failure lands here and marks the run Failed with the exception message.
                    // This includes the OperationCanceledException thrown when no source item is
                    // found and the not-enough-space exception.
                    _scheduledTransferRun.Status = ScheduledTransferRunStatus.Failed;
                    _scheduledTransferRun.ErrorMsg = e.Message;
                    _logger.Error(e, "Scheduled Transfer Error {0}, Id={1}", _scheduledTransfer.Name, _scheduledTransfer.Id);
                }
                finally
                {
                    // OnEnd runs on success, failure or stop, so the transfer always returns to
                    // Active and the run always gets its end time.
                    await OnEnd();
                }
            }
        }

        /// <summary>
        /// If the stored target folder is unreachable, try once to relocate it by name
        /// inside the stored parent folder; otherwise fail the run.
        /// </summary>
        private async Task<FileEntryBase> ResolveTargetFolder()
        {
            var targetFolder = _scheduledTransfer.TargetFolder;
            var account = AccountsProvider.Instance.Get(targetFolder.AccountId);
            var mgr = ConnectionManagerProvider.GetConnectionManager(account);
            try
            {
                // Listing the folder serves only as a reachability test; the returned content is
                // discarded.
                await mgr.GetFolderContent(targetFolder);
                return targetFolder;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Resolve scheduled transfer target folder (1)");

                Log(ActivitySeverity.Warning, Loc.Get("Jobs.Log.TargetFolderLookup", targetFolder.Name),
                    Loc.Get("Jobs.Log.Title.TargetFolderLookup"));
                try
                {
                    // With no stored parent, the bare throw rethrows the original error e, which
                    // the inner catch below logs and rethrows again.
                    if (_scheduledTransfer.TargetParentFolder == null)
                        throw;
                    var content = await mgr.GetFolderContent(_scheduledTransfer.TargetParentFolder);
                    // Only a directory with exactly the same name counts; a null listing or no
                    // match leads to the missing-folder exception.
                    var resolved = content?.FirstOrDefault(c => c.Name == _scheduledTransfer.TargetFolder.Name && c.IsDirectory);
                    if (resolved == null)
                        throw new Exception("Target folder is missing");

                    // The relocated entry replaces the stored target and is saved, so later runs
                    // start from it.
                    _scheduledTransfer.TargetFolder = resolved;
                    await _scheduledTransferService.Update(_scheduledTransfer);
                    Log(ActivitySeverity.Informational,
                        Loc.Get("Jobs.Log.TargetFolderRelocated", resolved.Name, _scheduledTransfer.TargetParentFolder.Name),
                        Loc.Get("Jobs.Log.Title.TargetFolderRelocated"));
                    return resolved;
                }
                catch (Exception inner)
                {
                    _logger.Error(inner, "Resolve scheduled transfer target folder (2)");
                    Log(ActivitySeverity.Error,
                        Loc.Get("Jobs.Log.TargetFolderUnreachable", targetFolder.Name, AccountLabel(account), inner.Message),
                        Loc.Get("Jobs.Log.Title.TargetFolderUnreachable"));
                    // Rethrows to Execute, which marks the run Failed.
                    throw;
                }
            }
        }

        private async Task TransferData(FileEntryBase targetFolder)
        {
            // Match the stored source items back to the live listing by name.
            var account = AccountsProvider.Instance.Get(_scheduledTransfer.SourceParentFolder.AccountId);
            var content = await ConnectionManagerProvider.GetConnectionManager(account)
                .GetFolderContent(_scheduledTransfer.SourceParentFolder);

            var resolved = new List<FileEntryBase>();
            var missingItems = new List<string>();

            foreach (var item in _scheduledTransfer.SourceItems)
            {
                // Matching uses exact names and takes the first hit. Example: 3 stored items with
                // 2 present give 2 resolved and 1 missing, which logs a warning and the transfer
                // goes on with the 2.
                var found = content?.FirstOrDefault(c => c.Name == item.Name);
                if (found != null)
                    resolved.Add(found);
                else
                    missingItems.Add(item.Name);
            }

            if (!resolved.Any())
            {
                Log(ActivitySeverity.Error,
                    Loc.Get("Jobs.Log.NoSourceItems", _scheduledTransfer.SourceParentFolder.Name,
                        AccountLabel(account), string.Join(", ", _scheduledTransfer.SourceItems.Select(c => c.Name))),
                    Loc.Get("Jobs.Log.Title.NoSourceItems"));
                // Caught by the catch in Execute, so the run ends as Failed, not Stopped.
                throw new OperationCanceledException();
            }

            if (missingItems.Any())
            {
                Log(ActivitySeverity.Warning,
                    Loc.Get("Jobs.Log.MissingSourceItems", missingItems.Count, string.Join(", ", missingItems)),
                    Loc.Get("Jobs.Log.Title.MissingSourceItems"));
                _scheduledTransferRun.MissingSourceItems = missingItems;
            }

            // Only items actually found are recorded as the run's source names.
            _scheduledTransferRun.SourceItemNames = resolved.Select(c => c.Name).ToList();

            var targetAccount = AccountsProvider.Instance.Get(targetFolder.AccountId);
            // These two strings only feed the queued log entry; the policy itself is applied
            // below.
            var conflictAction = _scheduledTransfer.OnTargetFileExists == OnTargetFileExistsAction.Skip
                ? Loc.Get("Jobs.Log.Conflict.Skip")
                : Loc.Get("Jobs.Log.Conflict.Replace");
            var compressionMode = !_scheduledTransfer.IsCompressionEnabled
                ? Loc.Get("Jobs.Log.Compression.Disabled")
                : Loc.Get(_scheduledTransfer.ZipPasswordProtectionEnabled
                    ? "Jobs.Log.Compression.ZipPassword" : "Jobs.Log.Compression.Zip");

            Log(ActivitySeverity.Informational,
                Loc.Get("Jobs.Log.TransferQueuedWithPolicy", resolved.Count, _scheduledTransfer.SourceParentFolder.Name,
                    AccountLabel(account), targetFolder.Name, AccountLabel(targetAccount), compressionMode, conflictAction),
                Loc.Get("Jobs.Log.Title.TransferQueued"));

            var transfer = new Transfer(resolved, targetFolder);

            // Apply the user's existing-file policy for uncompressed transfers.
            ScheduledTransferConflictResolver conflictResolver = null;
            // The resolver is attached only without compression; for zipped runs it stays null, so
            // no replace or skip counts are recorded.
            if (!_scheduledTransfer.IsCompressionEnabled)
            {
                conflictResolver = new ScheduledTransferConflictResolver(_scheduledTransfer.OnTargetFileExists);
                transfer.Resolver = conflictResolver;
            }

            if (_scheduledTransfer.IsCompressionEnabled)
            {
                var id = $"ScheduledTransfer_{DateTime.Now:yyyy_MM_dd_HHmmss}.zip";
                // The zip is named from the local time down to the second, and the password is
                // passed only when protection is enabled, otherwise null.
                transfer.EnableCompression(id, new CompressionSettings()
                {
                    Password = _scheduledTransfer.ZipPasswordProtectionEnabled ? _scheduledTransfer.ZipPassword : null,
                    CompressionLevel = _scheduledTransfer.ZipCompressionLevel,
                    ProtectionLevel = _scheduledTransfer.ZipProtectionLevel
                });
            }
            transfer.ProgressUpdated += TransferOnProgressUpdated;
            // Registers transfer.Stop under the transfer Id in the cache service while Start is
            // awaited; the finally clears it even if Start throws.
            _cacheService.SetJobStopAction(_scheduledTransfer.Id, transfer.Stop);
            try
            {
                await transfer.Start();
            }
            finally
            {
                _cacheService.ClearJobStopAction(_scheduledTransfer.Id);
            }
            // Checked before TransferSize is stored, so a space failure leaves the size null,
            // OnEnd reports 0, and the thrown exception marks the run Failed.
            if (transfer.NotEnoughSpace)
            {
                Log(ActivitySeverity.Error, Loc.Get("Jobs.Log.NotEnoughSpace",
                    AccountLabel(targetAccount), CommonHelper.FormatSize(transfer.TransferredBytes)),
                    Loc.Get("Jobs.Log.Title.NotEnoughSpace"));
                throw new Exception("Not enough space");
            }
            _scheduledTransferRun.TransferSize = transfer.TransferredBytes;
            // A stopped transfer records no conflict counts, and OnEnd adds no summary because its
            // switch has no Stopped case.
            if (transfer.State == TransferState.Stopped)
            {
                _scheduledTransferRun.Status = ScheduledTransferRunStatus.Stopped;
                Log(ActivitySeverity.Warning, Loc.Get("Jobs.Log.Stopped"), Loc.Get("Jobs.Log.Title.Stopped"));
            }
            else
            {
                // Example: FailedFilesCount 2 gives CompletedWithErrors plus the failed-files
                // warning below; 0 gives Completed.
                _scheduledTransferRun.Status = transfer.FailedFilesCount == 0
                    ? ScheduledTransferRunStatus.Completed
                    : ScheduledTransferRunStatus.CompletedWithErrors;
                if (conflictResolver != null)
                {
                    _scheduledTransferRun.ReplacedCount = conflictResolver.ReplacedCount;
                    _scheduledTransferRun.SkippedExistingCount = conflictResolver.SkippedExistingCount;
                    // An empty skipped-file list is stored as null.
                    _scheduledTransferRun.SkippedFiles = conflictResolver.SkippedFileNames.Any()
                        ? conflictResolver.SkippedFileNames : null;

                    // Only nonzero counts are listed. For example, 3 replaced and 0 skipped logs
                    // just the replaced part followed by a period, and both at zero logs nothing.
                    var parts = new List<string>();
                    if (conflictResolver.ReplacedCount > 0)
                        parts.Add(Loc.Get("Jobs.Log.Conflict.Replaced", conflictResolver.ReplacedCount));
                    if (conflictResolver.SkippedExistingCount > 0)
                        parts.Add(Loc.Get("Jobs.Log.Conflict.SkippedExisting", conflictResolver.SkippedExistingCount));
                    if (parts.Any())
                        Log(ActivitySeverity.Informational, string.Join(", ", parts) + ".",
                            Loc.Get("Jobs.Log.Title.ConflictSummary"));
                }
                if (transfer.FailedFilesCount > 0)
                {
                    Log(ActivitySeverity.Warning,
                        Loc.Get("Jobs.Log.TransferFailedFiles", transfer.FailedFilesCount, transfer.FilesCount,
                            CommonHelper.FormatSize(transfer.TransferredBytes)),
                        Loc.Get("Jobs.Log.Title.TransferCompletedWithErrors"));
                }
            }
        }

        /// <summary>
        /// Builds a progress string for the transfer's current state and pushes it to both the
        /// trigger and cache services on every update.
        /// </summary>
        private void TransferOnProgressUpdated(object sender, TransferProgressUpdatedEventArgs e)
        {
            string msg = "";
            switch (e.Transfer.State)
            {
                case TransferState.Completed:
                case TransferState.CompletedWithLostFile:
                    // A NaN progress value is shown as 0.0.
                    float percent = float.IsNaN(e.Progress) ? 0 : e.Progress;
                    msg = Loc.Get("Jobs.Progress.Completed", percent.ToString("0.0"));
                    break;

                case TransferState.CompressionDownloading:
                    msg = Loc.Get("Jobs.Progress.DownloadingForCompression", e.Transfer.Compressor.DownloadProgress.ToString(" 0.0"));
                    break;

                case TransferState.Compressing:
                    msg = Loc.Get("Jobs.Progress.Compressing", e.Transfer.Compressor.CompressionProgress.ToString(" 0.0"));
                    break;
            }

            // States not listed leave msg empty, and that empty string is still sent.
            _triggerService.SendScheduledTransferProgressUpdate(_scheduledTransfer, msg);
            _cacheService.SetScheduledTransferProgress(_scheduledTransfer, msg);
        }

        /// <summary>
        /// Marks the transfer Processing and stores it with a new run before any transfer work, so
        /// the status check in Execute sees it.
        /// </summary>
        private async Task OnStart()
        {
            _scheduledTransfer.Status = ScheduledTransferStatus.Processing;
            _scheduledTransferRun = new ScheduledTransferRun()
            {
                Id = Guid.NewGuid().ToString(),
                Status = ScheduledTransferRunStatus.Processing,
                StartTime = DateTime.Now
            };
            if (_scheduledTransfer.Runs == null)
                _scheduledTransfer.Runs = new List<ScheduledTransferRun>();
            // Runs is kept newest first.
            _scheduledTransfer.Runs.Insert(0, _scheduledTransferRun);
            ScheduledTransferHelper.TrimRunHistory(_scheduledTransfer);
            await _scheduledTransferService.Update(_scheduledTransfer);

            var trigger = _scheduledTransfer.LaunchType == LaunchType.Scheduled
                ? Loc.Get("Jobs.Log.Trigger.Scheduled", _scheduledTransfer.ScheduleType)
                : Loc.Get("Jobs.Log.Trigger.Manual");
            Log(ActivitySeverity.Informational,
                Loc.Get("Jobs.Log.Started", trigger, _scheduledTransfer.SourceItems?.Count ?? 0),
                Loc.Get("Jobs.Log.Title.Started"));
        }

        /// <summary>
        /// Restores Active status, stamps the end time, clears the shown progress with an empty
        /// string and stores the transfer before logging the summary.
        /// </summary>
        private async Task OnEnd()
        {
            _scheduledTransfer.Status = ScheduledTransferStatus.Active;
            _scheduledTransferRun.EndTime = DateTime.Now;
            _triggerService.SendScheduledTransferProgressUpdate(_scheduledTransfer, "");
            _cacheService.SetScheduledTransferProgress(_scheduledTransfer, "");
            await _scheduledTransferService.Update(_scheduledTransfer);

            // Duration and size fall back to zero when a time or the size is null, as when the run
            // failed before TransferData recorded a size.
            var duration = (_scheduledTransferRun.EndTime - _scheduledTransferRun.StartTime) ?? TimeSpan.Zero;
            var size = _scheduledTransferRun.TransferSize ?? 0L;
            // Only Completed, CompletedWithErrors and Failed get a summary entry; a stopped run
            // was already logged in TransferData.
            switch (_scheduledTransferRun.Status)
            {
                case ScheduledTransferRunStatus.Completed:
                    Log(ActivitySeverity.Success,
                        Loc.Get("Jobs.Log.TransferCompleted", CommonHelper.FormatSize(size), Utils.FormatDuration(duration)),
                        Loc.Get("Jobs.Log.Title.Completed"));
                    break;

                case ScheduledTransferRunStatus.CompletedWithErrors:
                    Log(ActivitySeverity.Warning,
                        Loc.Get("Jobs.Log.TransferCompletedWithErrorsBody", CommonHelper.FormatSize(size), Utils.FormatDuration(duration)),
                        Loc.Get("Jobs.Log.Title.CompletedWithErrors"));
                    break;

                case ScheduledTransferRunStatus.Failed:
                    Log(ActivitySeverity.Error,
                        Loc.Get("Jobs.Log.Failed", Utils.FormatDuration(duration), _scheduledTransferRun.ErrorMsg),
                        Loc.Get("Jobs.Log.Title.Failed"));
                    break;
            }

            // Sent last, after the final state has been stored.
            _triggerService.SendScheduledTransferEnded(_scheduledTransfer, _scheduledTransferRun);
        }

        /// <summary>
        /// Each entry is tagged with the transfer Id and Name and, once OnStart has run, the run
        /// Id.
        /// </summary>
        private void Log(ActivitySeverity severity, string content, string title = null, string detail = null)
        {
            _activityRequestsService.Add(ActivitySource.ScheduledTransfer, severity, content,
                title, _scheduledTransfer.Id, _scheduledTransfer.Name, _scheduledTransferRun?.Id, detail);
        }

        /// <summary>
        /// A null account yields the unknown-storage text; a blank Title falls back to the provider
        /// display name.
        /// </summary>
        private static string AccountLabel(AccountBase account)
        {
            if (account == null) return Loc.Get("Jobs.Log.UnknownStorage");
            return string.IsNullOrWhiteSpace(account.Title) ? account.ProviderDisplayName : account.Title;
        }
    }
}
