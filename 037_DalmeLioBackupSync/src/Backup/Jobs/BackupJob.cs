/*
 * Runs one backup of a stored backup record: it loads the record, skips it when paused or already
 * running, and otherwise takes a per-backup lock. Under the lock it marks the backup running,
 * creates a dated snapshot folder ending in "_part" on the target storage, and transfers the live
 * source items into it. If the transfer was not stopped, it then renames the folder to drop that
 * marker. Run state is shared between the steps through the _backup and _backupRun fields, so
 * OnStart must run first, and OnEnd runs last on every path to reset status, persist the run and
 * report the outcome. Every step writes activity entries through Log, scoped to the backup and its
 * current run.
 */
using Autofac;
using DalmeLio.BackupSync.Extensions;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Compression;
using DalmeLio.Core.Services;
using DalmeLio.BackupSync.Backup.Services;
using DalmeLio.Models.Activity;
using DalmeLio.Models.Backup;
using DalmeLio.Requests.Services;
using DalmeLio.Transfers.EventArgs;
using DalmeLio.Transfers.Transfers;
using Quartz;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DalmeLio.BackupSync.Backup.Jobs
{
    public class BackupJob : BaseScheduledJob<BackupJobParameters>
    {

        private readonly IBackupService _backupService;
        private readonly ITriggerService _triggerService;
        private readonly IActivityRequestsService _activityRequestsService;
        private readonly ICacheService _cacheService;
        private readonly ILogger _logger;

        /// <summary>
        /// Record loaded at the start of Execute; every step mutates it and several persist it
        /// through _backupService.Update.
        /// </summary>
        private BackupItem _backup;
        /// <summary>
        /// Run entry created by OnStart and inserted into _backup.Runs; each later step records
        /// folder name, size and status on it.
        /// </summary>
        private BackupRun _backupRun;
        /// <summary>
        /// Kept so OnEnd can attach the full exception text as the detail of the Failed entry.
        /// </summary>
        private Exception _runException;

        public BackupJob(IBackupService backupService, ITriggerService triggerService, IActivityRequestsService activityRequestsService, ICacheService cacheService, ILogger logger)
        {
            _backupService = backupService;
            _triggerService = triggerService;
            _activityRequestsService = activityRequestsService;
            _cacheService = cacheService;
            _logger = logger;
        }

        protected override async Task Execute(BackupJobParameters data, IJobExecutionContext context)
        {

            _backup = await _backupService.Get(data.BackupId);

            // Paused backups are skipped without logging.
            if (_backup.Status == BackupStatus.Paused)
            {
                // Returns before the lock and before any run entry is created, so a paused backup
                // leaves no trace in its history.
                return;
            }
            
            // Running is set and persisted by OnStart, so a trigger arriving during an active run
            // ends here with an informational entry instead of queuing on the lock.
            if (_backup.Status == BackupStatus.Running)
            {
                Log(ActivitySeverity.Information, Loc.Get("Jobs.Log.Skipped"), Loc.Get("Jobs.Log.Title.Skipped"));
                return;
            }

            // Serializes runs of the same backup id that pass the status checks together; the lock
            // is released only after OnEnd has finished.
            using (await SingleLock.LockAsync(_backup.Id))
            {
                try
                {
                    await OnStart();
                    
                    var folder = await CreateFolder();

                    await TransferData(folder);

                    // A stopped transfer keeps the "_part" suffix, so a partial snapshot stays
                    // distinguishable from a complete one.
                    if (_backupRun.Status != BackupRunStatus.Stopped)
                    {
                        await RenameFolder(folder);    
                    }
                    
                }
                catch (Exception ex)
                {
                    // Every failure, including the OperationCanceledException thrown when no
                    // source item exists, ends as a Failed run whose message OnEnd reports.
                    _backupRun.Status = BackupRunStatus.Failed;
                    _backupRun.ErrorMsg = ex.Message;
                    _runException = ex;

                    _logger.Error(ex, "Backup Error {0}, Id={1}", _backup.Name, _backup.Id);
                }
                finally
                {
                    // Runs on success, stop and failure alike, so the backup is always returned to
                    // Idle and the run gets an end time.
                    await OnEnd();
                }
            }
        }

        /// <summary>
        /// Creates the dated snapshot folder inside the backup's target folder, relocating the
        /// target folder by name inside its parent when the stored entry no longer resolves.
        /// </summary>
        private async Task<FileEntryBase> CreateFolder()
        {
            var targetFolder = _backup.TargetFolder;
            // The name has the form Backup_<timestamp>_<FileNameId>_<3 random chars>_part; the
            // random part keeps two runs in the same second apart, and "_part" must stay last
            // because RenameFolder cuts at the last underscore.
            var folderName = $"Backup_{DateTime.Now:yyyy_MM_dd_HHmmss}_{_backup.FileNameId}_{CommonHelper.RandomString(3)}_part"; // _part -> removed at end of process
            var account = AccountsProvider.Instance.Get(targetFolder.AccountId);
            var mgr = ConnectionManagerProvider.GetConnectionManager(account);

            FileEntryBase folder = null;
            try
            {
                // The first attempt uses the stored target folder entry as is.
                folder = await mgr.CreateDirectory(folderName, targetFolder);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Create backup folder (1)");

                // Recovery: the stored target folder doesn't resolve on the storage.
                // Look it up again by name inside the stored target parent folder.
                Log(ActivitySeverity.Warning, Loc.Get("Jobs.Log.TargetFolderLookup", targetFolder.Name), Loc.Get("Jobs.Log.Title.TargetFolderLookup"));

                try
                {
                    var cnt = await mgr.GetFolderContent(_backup.TargetParentFolder);
                    // Matched by exact name and directory flag; if several entries match, the
                    // first one listed is used.
                    var newTargetFolder = cnt.FirstOrDefault(c => c.Name == _backup.TargetFolder.Name && c.IsDirectory);

                    if (newTargetFolder == null)
                        throw new Exception("Target folder is missing");

                    folder = await mgr.CreateDirectory(folderName, newTargetFolder);

                    // The relocated entry replaces the stored one and is saved by the Update call
                    // below.
                    _backup.TargetFolder = newTargetFolder;
                    Log(ActivitySeverity.Information, Loc.Get("Jobs.Log.TargetFolderRelocated", newTargetFolder.Name, _backup.TargetParentFolder.Name), Loc.Get("Jobs.Log.Title.TargetFolderRelocated"));
                }
                catch (Exception ex2)
                {
                    _logger.Error(ex2, "Create backup folder (2)");

                    // Names both the missing target folder and the storage it lives on.
                    Log(ActivitySeverity.Critical, Loc.Get("Jobs.Log.TargetFolderUnreachable", _backup.TargetFolder.Name, AccountLabel(account), ex2.Message), Loc.Get("Jobs.Log.Title.TargetFolderUnreachable"));
                    // Rethrows the second error to Execute, which marks the run Failed.
                    throw;
                }
            }

            // Stored with the "_part" suffix so a run that stops or fails later still names the
            // folder it left behind.
            _backupRun.FolderName = folderName;

            // Persist FolderName to DB so the row stays in sync with the runs collection.
            await _backupService.Update(_backup);

            Log(ActivitySeverity.Information, Loc.Get("Jobs.Log.SnapshotFolderCreated", folderName, targetFolder.Name, AccountLabel(account)), Loc.Get("Jobs.Log.Title.SnapshotFolderCreated"));

            return folder;
        }

        /// <summary>
        /// Builds the transfer of source items into the snapshot folder, wires progress and
        /// job-stop, runs it, then validates the outcome (map missing sources, space check,
        /// failed-file tally), recording the byte count and final run status.
        /// </summary>
        private async Task TransferData(FileEntryBase backupFolder)
        {

            var sourceAccount = AccountsProvider.Instance.Get(_backup.SourceParentFolder.AccountId);

            // Source status
            var connManSource = ConnectionManagerProvider.GetConnectionManager(sourceAccount);

            // Each configured item is matched by name against this live listing, so an item
            // renamed or deleted on the source counts as missing.
            var cnt = await connManSource.GetFolderContent(_backup.SourceParentFolder);

            // A source item missing from the live source folder is skipped, never transferred.
            var sourceItems = new List<FileEntryBase>();
            var missingSources = new List<string>();
            foreach (var item in _backup.SourceItems)
            {
                var live = cnt.FirstOrDefault(c => c.Name == item.Name);
                if (live != null)
                    sourceItems.Add(live);
                else
                    missingSources.Add(item.Name);
            }

            // Only an empty result aborts. For example, with 3 configured items of which 1 is
            // gone, 2 are transferred and a warning lists the missing one.
            if (!sourceItems.Any())
            {
                Log(ActivitySeverity.Critical, Loc.Get("Jobs.Log.NoSourceItems", _backup.SourceParentFolder.Name, AccountLabel(sourceAccount), string.Join(", ", _backup.SourceItems.Select(c => c.Name))), Loc.Get("Jobs.Log.Title.NoSourceItems"));
                // Caught by Execute like any other exception, so the run ends Failed with this
                // exception's message.
                throw new OperationCanceledException();
            }
            if (missingSources.Any())
                Log(ActivitySeverity.Warning, Loc.Get("Jobs.Log.MissingSourceItems", missingSources.Count, string.Join(", ", missingSources)), Loc.Get("Jobs.Log.Title.MissingSourceItems"));
            // eo (validation)

            // Target status
            var targetAccount = AccountsProvider.Instance.Get(_backup.TargetFolder.AccountId);
            
            string encryptionPassword = null;
            // With encryption on, an empty password fails the run before any data is moved, so no
            // unencrypted snapshot is written.
            if (_backup.IsEncryptionEnabled)
            {
                encryptionPassword = _backup.GetEncryptionPassword();
                if (string.IsNullOrEmpty(encryptionPassword))
                {
                    Log(ActivitySeverity.Critical, Loc.Get("Jobs.Log.EncryptionPasswordUnavailable"), Loc.Get("Jobs.Log.Title.EncryptionPasswordUnavailable"));
                    throw new Exception("Encryption password unavailable");
                }
            }

            var compressionLabel = Loc.Get(CompressionLogKey());
            Log(ActivitySeverity.Information, Loc.Get("Jobs.Log.TransferQueued", sourceItems.Count, _backup.SourceParentFolder.Name, AccountLabel(sourceAccount), _backup.TargetFolder.Name, AccountLabel(targetAccount), compressionLabel), Loc.Get("Jobs.Log.Title.TransferQueued"));

            // When an archive is required, the transfer compresses (and optionally encrypts)
            // the sources into a single ZIP before transferring it.
            var transfer = new Transfer(sourceItems, backupFolder, DalmeLio.Transfers.Enums.TransferType.Backup);
            // Whether to archive is left to RequiresArchive; the password stays null when
            // encryption is off.
            if (_backup.RequiresArchive())
                transfer.EnableCompression("Backup.zip", new CompressionSettings
                {
                    Password = encryptionPassword,
                    CompressionLevel = _backup.EffectiveCompressionLevel(),
                    ProtectionLevel = _backup.EffectiveProtectionLevel()
                });
            // The handler pushes a progress text for each update to the trigger service and the
            // cache.
            transfer.ProgressUpdated += TransferOnProgressUpdated;

            // Exposes transfer.Stop under the backup id so a stop request made elsewhere reaches
            // this transfer. The finally block clears it even when Start throws, leaving no stop
            // action pointing at a finished transfer.
            _cacheService.SetJobStopAction(_backup.Id, transfer.Stop);
            try
            {
                await transfer.Start();
            }
            finally
            {
                _cacheService.ClearJobStopAction(_backup.Id);
            }

            // Validation
            if (transfer.NotEnoughSpace)
            {
                Log(ActivitySeverity.Critical, Loc.Get("Jobs.Log.NotEnoughSpace", AccountLabel(targetAccount), CommonHelper.FormatSize(transfer.TransferredBytes)), Loc.Get("Jobs.Log.Title.NotEnoughSpace"));
                throw new Exception("Not enough space");
            }
            // eo (validation)

            _backupRun.TransferSize = transfer.TransferredBytes;

            // A stop yields a Stopped status, which makes Execute skip the rename and OnEnd write
            // no completion entry.
            if (transfer.State == TransferState.Stopped)
            {
                _backupRun.Status = BackupRunStatus.Stopped;
                Log(ActivitySeverity.Warning, Loc.Get("Jobs.Log.Stopped"), Loc.Get("Jobs.Log.Title.Stopped"));
            }
            else
            {
                // For example, 2 failed out of 10 files gives CompletedWithErrors and a warning
                // naming 2 of 10 with the bytes moved; 0 failed gives Success.
                _backupRun.Status = transfer.FailedFilesCount == 0 ? BackupRunStatus.Success : BackupRunStatus.CompletedWithErrors;
                if (transfer.FailedFilesCount > 0)
                    Log(ActivitySeverity.Warning, Loc.Get("Jobs.Log.TransferFailedFiles", transfer.FailedFilesCount, transfer.FilesCount, CommonHelper.FormatSize(transfer.TransferredBytes)), Loc.Get("Jobs.Log.Title.TransferCompletedWithErrors"));
            }
        }

        /// <summary>
        /// Activity-log key for how the snapshot is assembled — compression × encryption.
        /// </summary>
        private string CompressionLogKey()
        {
            // Picks one of four keys from the encryption and compression flags; encryption is
            // checked first, so encryption without compression gets its own key.
            if (_backup.IsEncryptionEnabled)
                return _backup.IsCompressionEnabled ? "Jobs.Log.Compression.ZipEncrypted" : "Jobs.Log.Compression.EncryptedOnly";
            return _backup.IsCompressionEnabled ? "Jobs.Log.Compression.Zip" : "Jobs.Log.Compression.Disabled";
        }

        /// <summary>
        /// Only completed or failed transfers and the two compression phases produce text; any
        /// other state sends an empty string, which clears the shown progress.
        /// </summary>
        private void TransferOnProgressUpdated(object sender, TransferProgressUpdatedEventArgs e)
        {
            var progress = "";

            if (e.Transfer.State == TransferState.Completed || e.Transfer.State == TransferState.Failed)
            {
                // A NaN progress is reported as 0.0 instead of "NaN".
                var value = float.IsNaN(e.Progress) ? 0 : e.Progress;
                progress = Loc.Get("Jobs.Progress.Completed", value.ToString("0.0"));
            }
            else if (e.Transfer.State == TransferState.Compressing_Downloading)
                progress = Loc.Get("Jobs.Progress.DownloadingForCompression", e.Transfer.Compressor.DownloadProgress.ToString(" 0.0"));
            else if (e.Transfer.State == TransferState.Compressing)
                progress = Loc.Get("Jobs.Progress.Compressing", e.Transfer.Compressor.CompressionProgress.ToString(" 0.0"));

            _triggerService.SendBackupProgressUpdate(_backup, progress);
            _cacheService.SetProgress(_backup, progress);
        }

        private async Task RenameFolder(FileEntryBase folder)
        {

            var targetFolder = _backup.TargetFolder;
            var connManTarget = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.Get(targetFolder.AccountId));

            // Remove the trailing `_part` marker from the snapshot folder name.

            var trimmedName = folder.Name.Substring(0, folder.Name.LastIndexOf('_'));
            await connManTarget.Rename(folder, trimmedName);

            _backupRun.FolderName = folder.Name;
        }

        private async Task OnStart()
        {
            _backup.Status = BackupStatus.Running;

            // Every run gets a new id and starts as Wip; TransferData or the catch in Execute
            // later sets its final status.
            _backupRun = new BackupRun
            {
                Id = Guid.NewGuid().ToString(),
                Status = BackupRunStatus.Wip,
                StartTime = DateTime.Now
            };

            _backup.Runs ??= new List<BackupRun>();
            // Newest runs go first; the helper call below is then applied to the grown list.
            _backup.Runs.Insert(0, _backupRun);
            BackupHelper.TrimRunHistory(_backup);

            // Persists Running before any work starts, so an overlapping trigger is turned away by
            // the check in Execute.
            await _backupService.Update(_backup);

            // The trigger text includes the schedule type only for scheduled launches.
            var launchText = _backup.LaunchType == LaunchType.Scheduled ? Loc.Get("Jobs.Log.Trigger.Scheduled", _backup.ScheduleType) : Loc.Get("Jobs.Log.Trigger.Manual");
            Log(ActivitySeverity.Information, Loc.Get("Jobs.Log.Started", launchText, _backup.SourceItems?.Count ?? 0), Loc.Get("Jobs.Log.Title.Started"));
        }

        private async Task OnEnd()
        {
            // Reset before the Update below, so the backup is saved as Idle whatever the outcome.
            _backup.Status = BackupStatus.Idle;
            _backupRun.EndTime = DateTime.Now;

            // An empty progress text clears what the trigger service and the cache show for this
            // backup.
            _triggerService.SendBackupProgressUpdate(_backup, "");
            _cacheService.SetProgress(_backup, "");
            await _backupService.Update(_backup);

            // The subtraction of the two times falls back to zero when either time is missing.
            var duration = (_backupRun.EndTime - _backupRun.StartTime) ?? TimeSpan.Zero;
            var bytes = _backupRun.TransferSize ?? 0;
            var size = CommonHelper.FormatSize(bytes);
            // Only Success, CompletedWithErrors and Failed get a closing entry here; a Stopped run
            // was already logged by TransferData.
            if (_backupRun.Status == BackupRunStatus.Success)
                Log(ActivitySeverity.Success, Loc.Get("Jobs.Log.BackupCompleted", size, _backupRun.FolderName, Utils.FormatDuration(duration)), Loc.Get("Jobs.Log.Title.Completed"));
            else if (_backupRun.Status == BackupRunStatus.CompletedWithErrors)
                Log(ActivitySeverity.Warning, Loc.Get("Jobs.Log.BackupCompletedWithErrors", size, _backupRun.FolderName, Utils.FormatDuration(duration)), Loc.Get("Jobs.Log.Title.CompletedWithErrors"));
            else if (_backupRun.Status == BackupRunStatus.Failed)
            {
                Log(ActivitySeverity.Critical, Loc.Get("Jobs.Log.Failed", Utils.FormatDuration(duration), _backupRun.ErrorMsg), Loc.Get("Jobs.Log.Title.Failed"), _runException?.ToString());
            }

            // Sent last, after the record is persisted and the closing entry is written.
            _triggerService.SendBackupEnded(_backup, _backupRun);
        }

        /// <summary>
        /// Writes an activity entry scoped to this backup (id, name, run id); severity drives
        /// display, title a short human name, detail the raw technical text (exception text).
        /// </summary>
        private void Log(ActivitySeverity severity, string content, string title = null, string detail = null)
        {
            // runId is null while no run entry exists, so entries written before OnStart carry
            // only the backup scope.
            _activityRequestsService.Add(
                ActivitySource.Backup,
                severity,
                content,
                title: title,
                scopeId: _backup.Id,
                objectName: _backup.Name,
                runId: _backupRun?.Id,
                detail: detail);
        }

        /// <summary>storage label for an activity line — the account's Title, falling back to its provider name.</summary>
        private static string AccountLabel(AccountBase account) =>
            account == null ? Loc.Get("Jobs.Log.UnknownStorage") : (string.IsNullOrWhiteSpace(account.Title) ? account.ProviderDisplayName : account.Title);
    }
}
