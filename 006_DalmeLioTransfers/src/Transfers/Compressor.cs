/*
 * Run carries out the download, pack and upload steps in that order. Each step records its byte
 * counts in the long fields through Interlocked, so the progress properties can be read from other
 * threads while the work goes on. Download returns the entries that arrived, and Pack writes only
 * those. Upload sends the archive under the destination's existing-file rules, and
 * ReportArchiveProgress, called back through the transfer, moves the sent count only for the
 * archive that Upload set. Cancellation is checked between steps and inside the loops, and the
 * working folder is removed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Compression;
using DalmeLio.Core.Services;
using DalmeLio.Transfers.Enums;
using ICSharpCode.SharpZipLib.Zip;
using Serilog;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// Packs the items of a transfer into one ZIP archive and sends the archive instead of the
    /// items: the files are downloaded into a local working folder (DownloadingForCompression),
    /// packed with the chosen level, and with a password AES-encrypted (Compressing), and the
    /// archive is sent to the destination folder (Transferring). The working folder is removed
    /// afterwards. A file that cannot be downloaded is reported failed and left out of the
    /// archive.
    /// </summary>
    public class Compressor
    {
        private readonly Transfer _transfer;
        /// <summary>
        /// Shared between the worker and progress readers: every write goes through Interlocked,
        /// and Run resets the four counters at the start of a run.
        /// </summary>
        private long _downloadedBytes;
        private long _downloadTotal;
        private long _packedBytes;
        private long _uploadedBytes;
        private long _archiveSize;

        public Compressor(Transfer transfer, string zipName, CompressionSettings settings)
        {
            _transfer = transfer ?? throw new ArgumentNullException(nameof(transfer));
            // When no settings are given, compression level 5 is used.
            Settings = settings ?? new CompressionSettings { CompressionLevel = 5 };
            ZipName = NormalizeName(zipName);
        }

        /// <summary>
        /// File name of the archive at the destination.
        /// </summary>
        public string ZipName { get; }

        public CompressionSettings Settings { get; }

        /// <summary>
        /// The archive: the local working copy while it is built, the entry at the destination
        /// once it arrived.
        /// </summary>
        public FileEntryBase ZipFileItem { get; private set; }

        /// <summary>
        /// The archive at the destination, once it arrived.
        /// </summary>
        public FileEntryBase Result { get; private set; }

        /// <summary>
        /// Percent of the items' bytes downloaded.
        /// </summary>
        public float DownloadProgress => Percent(Interlocked.Read(ref _downloadedBytes), Interlocked.Read(ref _downloadTotal));

        /// <summary>
        /// Percent of the downloaded bytes packed.
        /// </summary>
        public float CompressionProgress => Percent(Interlocked.Read(ref _packedBytes), Interlocked.Read(ref _downloadedBytes));

        /// <summary>
        /// Percent of the archive sent.
        /// </summary>
        public float UploadProgress => Percent(Interlocked.Read(ref _uploadedBytes), Interlocked.Read(ref _archiveSize));

        /// <summary>
        /// Bytes of the archive sent so far.
        /// </summary>
        public long UploadedBytes => Interlocked.Read(ref _uploadedBytes);

        /// <summary>
        /// The archive while it is sent.
        /// </summary>
        internal TransferFile Archive { get; private set; }

        /// <summary>
        /// Progress of the archive upload, reported through the transfer.
        /// </summary>
        internal void ReportArchiveProgress(TransferFile file, long bytes)
        {
            // Other files of the transfer report through the same path, so only the exact archive
            // object set in Upload moves the counter; before Upload, Archive is null and nothing
            // matches.
            if (ReferenceEquals(file, Archive))
                Interlocked.Exchange(ref _uploadedBytes, bytes);
        }

        internal async Task Run(CancellationToken token)
        {
            // The folder is created before the try, so if creating it fails there is nothing for
            // the finally block to delete.
            var workFolder = CreateWorkFolder(_transfer.TotalSize);
            try
            {
                var contentFolder = Path.Combine(workFolder, "content");
                Directory.CreateDirectory(contentFolder);

                // The tree is read once into a list, so the total below and the download loop see
                // the same entries.
                var tree = _transfer.EnumerateTree().ToList();
                // Folders add nothing and negative sizes count as 0; for example, files of 10 and
                // -1 bytes plus one folder give a total of 10.
                Interlocked.Exchange(ref _downloadTotal, tree.Where(t => !t.Item.IsDirectory).Sum(t => Math.Max(0, t.Item.Size)));
                Interlocked.Exchange(ref _downloadedBytes, 0);
                Interlocked.Exchange(ref _packedBytes, 0);
                Interlocked.Exchange(ref _uploadedBytes, 0);

                _transfer.ChangeState(TransferState.DownloadingForCompression);
                var packed = await Download(tree, contentFolder, token).ConfigureAwait(false);

                // Checked between steps so a cancel that comes after the downloads does not start
                // packing.
                token.ThrowIfCancellationRequested();
                _transfer.ChangeState(TransferState.Compressing);
                var zipPath = Path.Combine(workFolder, ZipName);
                // Pack does blocking file I/O, so it runs on a thread-pool thread.
                await Task.Run(() => Pack(packed, contentFolder, zipPath, token), token).ConfigureAwait(false);
                // The entry describes the local archive, and its Size becomes the total for
                // UploadProgress.
                ZipFileItem = LocalFileTransferApi.CreateEntry(zipPath);
                Interlocked.Exchange(ref _archiveSize, ZipFileItem.Size);

                token.ThrowIfCancellationRequested();
                _transfer.ChangeState(TransferState.Transferring);
                var result = await Upload(zipPath, token).ConfigureAwait(false);
                // If Upload returns no entry, Result stays unset and ZipFileItem keeps describing
                // the local copy.
                if (result != null)
                {
                    Result = result;
                    ZipFileItem = result;
                }
            }
            finally
            {
                // Removes the downloaded files and the local archive on success, failure or cancel
                // alike.
                TryDelete(workFolder);
            }
        }

        /// <summary>
        /// Downloads every file of the tree below the content folder; returns what arrived.
        /// </summary>
        private async Task<List<(TransferFile Item, string RelativePath)>> Download(List<(TransferFile Item, string RelativePath)> tree,
            string contentFolder, CancellationToken token)
        {
            var sourceApi = TransferApiProvider.GetTransferApi(_transfer.SourceAccount);
            var arrived = new List<(TransferFile Item, string RelativePath)>();
            foreach (var entry in tree)
            {
                token.ThrowIfCancellationRequested();
                await _transfer.WaitIfPausedAsync(token).ConfigureAwait(false);
                var item = entry.Item;
                // Items already Completed or Failed are passed over, which also leaves them out of
                // the archive.
                if (item.Done)
                {
                    continue;
                }

                // ToLocalPath drops "." and ".." segments, so the local path stays below the
                // content folder.
                var localPath = Path.Combine(contentFolder, ToLocalPath(entry.RelativePath));
                _transfer.ChangeItemState(item, ItemTransferState.Active);
                try
                {
                    if (item.IsDirectory)
                    {
                        Directory.CreateDirectory(localPath);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                        // The source is asked for a download address only when the item has none
                        // yet.
                        if (string.IsNullOrEmpty(item.DownloadUrl))
                            item.DownloadUrl = await sourceApi.GetDownloadUri(item).ConfigureAwait(false);
                        // The callback reports this file's running count, so adding it to the
                        // bytes counted before this file makes the total grow across files.
                        var before = Interlocked.Read(ref _downloadedBytes);
                        using (var source = await sourceApi.GetDownloadStream(item).ConfigureAwait(false))
                        using (var target = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true))
                        {
                            await LocalFileTransferApi.CopyWithProgress(source, target, bytes =>
                            {
                                Interlocked.Exchange(ref _downloadedBytes, before + bytes);
                                _transfer.UpdateItemProgress(item, bytes);
                            }, token).ConfigureAwait(false);
                        }
                        // After the copy, the count is set from the file's real length on disk, so
                        // a size from the source that differed does not stay in the total.
                        Interlocked.Exchange(ref _downloadedBytes, before + new FileInfo(localPath).Length);
                        _transfer.CountPacked(item);
                    }
                    // Per-item progress is cleared on every outcome; the bytes stay counted in
                    // _downloadedBytes.
                    item.TransferredBytes = 0;
                    arrived.Add(entry);
                    _transfer.ChangeItemState(item, ItemTransferState.Completed);
                }
                catch (Exception) when (token.IsCancellationRequested)
                {
                    item.TransferredBytes = 0;
                    _transfer.ChangeItemState(item, ItemTransferState.Pending);
                    throw new OperationCanceledException(token);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "{Item} could not be downloaded for compression", item.FullName);
                    item.ErrorDetails = ex.Message;
                    item.TransferredBytes = 0;
                    _transfer.ChangeItemState(item, ItemTransferState.Failed);
                }
            }
            return arrived;
        }

        private void Pack(List<(TransferFile Item, string RelativePath)> entries, string contentFolder, string zipPath, CancellationToken token)
        {
            // An empty password is treated as no password.
            var password = string.IsNullOrEmpty(Settings.Password) ? null : Settings.Password;
            using (var file = new FileStream(zipPath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var zip = new ZipOutputStream(file))
            {
                // The level is clamped to 0..9; for example, 12 becomes 9 and -1 becomes 0.
                zip.SetLevel(Math.Max(0, Math.Min(9, Settings.CompressionLevel)));
                zip.UseZip64 = UseZip64.Dynamic;
                if (password != null)
                    zip.Password = password;

                var buffer = new byte[81920];
                foreach (var (item, relativePath) in entries)
                {
                    token.ThrowIfCancellationRequested();
                    // Backslashes become forward slashes before the name is cleaned, so ZIP entry
                    // names use one kind of separator.
                    var name = ICSharpCode.SharpZipLib.Zip.ZipEntry.CleanName(relativePath.Replace('\\', '/'));
                    var localPath = Path.Combine(contentFolder, ToLocalPath(relativePath));
                    if (item.IsDirectory)
                    {
                        // A folder is written as a name ending in "/" with no data; folder entries
                        // get no AES key size.
                        var folderEntry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(name.TrimEnd('/') + "/")
                        {
                            DateTime = item.File.LastModification?.ToLocalTime() ?? DateTime.Now,
                            IsUnicodeText = true
                        };
                        zip.PutNextEntry(folderEntry);
                        zip.CloseEntry();
                        continue;
                    }

                    var info = new FileInfo(localPath);
                    var entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(name)
                    {
                        DateTime = item.File.LastModification?.ToLocalTime() ?? info.LastWriteTime,
                        Size = info.Length,
                        IsUnicodeText = true
                    };
                    if (password != null)
                        entry.AESKeySize = AesKeySize(Settings.ProtectionLevel);
                    zip.PutNextEntry(entry);
                    using (var source = info.OpenRead())
                    {
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            token.ThrowIfCancellationRequested();
                            zip.Write(buffer, 0, read);
                            // These are uncompressed bytes read, so CompressionProgress compares
                            // them with _downloadedBytes on the same scale.
                            Interlocked.Add(ref _packedBytes, read);
                        }
                    }
                    zip.CloseEntry();
                }
                // Finish writes the archive's closing directory before the streams are disposed.
                zip.Finish();
            }
        }

        /// <summary>
        /// Sends the archive; an archive of the same name at the destination is put to the
        /// resolver like any existing file.
        /// </summary>
        private async Task<FileEntryBase> Upload(string zipPath, CancellationToken token)
        {
            var destinationApi = TransferApiProvider.GetTransferApi(_transfer.DestinationAccount);
            var connection = ConnectionManagerProvider.GetConnectionManager(_transfer.DestinationAccount);
            var folder = _transfer.DestinationFolder;
            // The entry's ID is the local path, which is where LocalFileTransferApi reads the
            // archive from.
            var archive = new TransferFile(LocalFileTransferApi.CreateEntry(zipPath));
            archive.File.Name = ZipName;

            var listing = await connection.GetFolderContent(folder).ConfigureAwait(false);
            // The match is exact, case-sensitive and limited to files; a folder with the archive's
            // name does not count as a conflict.
            var existing = listing?.FirstOrDefault(e => e != null && !e.IsDirectory && string.Equals(e.Name, ZipName, StringComparison.Ordinal));
            if (existing != null)
            {
                var action = await _transfer.Resolver.ResolveFileExists(archive.File, existing).ConfigureAwait(false);
                if (action == FileExistsAction.Skip)
                {
                    Log.Information("Archive {Name} exists at the destination and was kept", ZipName);
                    // On Skip nothing is sent; Run keeps the existing entry as Result.
                    return existing;
                }
                // The new archive goes up under a temporary name and replaces the old one after.
                archive.File.Name = ZipName + ".part";
            }

            // Set before sending so that ReportArchiveProgress recognises progress callbacks for
            // this archive.
            Archive = archive;
            var result = await destinationApi.Transfer(new LocalFileTransferApi(), archive, folder, token, _transfer).ConfigureAwait(false);
            // Once the transfer returns, the sent count is set to the full size, so UploadProgress
            // reads 100 whatever the last callback reported.
            Interlocked.Exchange(ref _uploadedBytes, Interlocked.Read(ref _archiveSize));

            if (existing != null)
            {
                // The old archive is removed first so that the rename to ZipName has a free name.
                await connection.Remove(existing).ConfigureAwait(false);
                await connection.Rename(result, ZipName).ConfigureAwait(false);
                // The returned entry is given the final name and path here; for example,
                // /backup/Archive.zip.part becomes /backup/Archive.zip.
                result.FullName = TransferApiBase.CombinePath(TransferContent.GetParentPath(result.FullName), ZipName);
                result.Name = ZipName;
            }
            return result;
        }

        private static int AesKeySize(int protectionLevel)
        {
            // 0 is passed through and 128, 192 and 256 are kept; any other value, such as 64,
            // becomes 256.
            switch (protectionLevel)
            {
                case 0:
                    return 0;
                case 128:
                case 192:
                case 256:
                    return protectionLevel;
                default:
                    return 256;
            }
        }

        private static string CreateWorkFolder(long size)
        {
            string folder = null;
            try
            {
                var container = ContainerService.GetContainer();
                // Temp storage is used when the container has it registered, and it is asked for
                // twice the transfer size. Any error here is logged, and the system temp folder is
                // used instead.
                if (container != null && container.TryResolve<ITempStorage>(out var tempStorage))
                    folder = tempStorage.GetTempPath(size * 2);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Temp storage not available for compression");
            }

            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Path.GetTempPath(), "DalmeLio", "zip_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static void TryDelete(string folder)
        {
            try
            {
                // Errors are logged, not thrown, so a failed cleanup in Run's finally block does
                // not replace the run's own exception or result.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Compression work folder {Folder} could not be removed", folder);
            }
        }

        private static string ToLocalPath(string relativePath)
        {
            // Splits on both kinds of separator and drops empty, "." and ".." parts; for example,
            // "a/../b\c" becomes a, b, c joined with the local separator.
            var parts = relativePath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries)
                                    .Where(p => p != "." && p != "..")
                                    .ToArray();
            return Path.Combine(parts);
        }

        private static string NormalizeName(string zipName)
        {
            // A blank name gives "Archive.zip"; for example, " My/Files " becomes "My_Files.zip",
            // while "data.ZIP" is kept as it is.
            var name = string.IsNullOrWhiteSpace(zipName) ? "Archive.zip" : zipName.Trim();
            name = name.Replace('/', '_').Replace('\\', '_');
            if (!name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                name += ".zip";
            return name;
        }

        private static float Percent(long done, long total)
        {
            // With no total, the result is 100 if anything was done and 0 otherwise. Otherwise it
            // is capped at 100; for example, 50 of 200 gives 25 and 150 of 100 gives 100.
            if (total <= 0)
                return done > 0 ? 100f : 0f;
            return Math.Min(100f, done * 100f / total);
        }
    }
}
