/*
 * Runs a ZIP extraction on a worker task, checks each entry's target path and raises progress as
 * bytes are written. ExtractAsync checks its arguments, takes a token from the shared cancellation
 * source under a lock and hands Extract to Task.Run. Cancel and Dispose use the same source under
 * the same lock. Extract walks the entries once, writing folders and files and calling Report,
 * which stores the percent in Progress and raises ProgressUpdated.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Transfers.EventArgs;
using ICSharpCode.SharpZipLib.Zip;

namespace DalmeLio.Transfers.Compression
{
    /// <summary>
    /// Extracts a local ZIP archive, password protected or not, into a local folder and reports
    /// the progress by bytes written. A protected archive without a password gives
    /// UnauthorizedAccessException; a wrong password gives the ZipException of the ZIP library,
    /// whose message names the password. Entries that would land outside the target folder are
    /// refused.
    /// </summary>
    public class FileDecompressor : IDisposable
    {
        /// <summary>
        /// Guards every read, replacement and disposal of _cts.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Shared by every extraction started on this instance, so one Cancel stops all runs that
        /// hold its token.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Last value passed to Report; written on the worker thread.
        /// </summary>
        private float _progress;

        public event EventHandler<ExtractionProgressEventArgs> ProgressUpdated;

        /// <summary>
        /// Percent of the current extraction done.
        /// </summary>
        public float Progress => _progress;

        public Task ExtractAsync(string zipFilePath, string destinationPath, string password)
        {
            if (string.IsNullOrEmpty(zipFilePath))
                throw new ArgumentNullException(nameof(zipFilePath));
            if (string.IsNullOrEmpty(destinationPath))
                throw new ArgumentNullException(nameof(destinationPath));

            CancellationToken token;
            lock (_sync)
            {
                // A cancelled source would stop the new run at once, so a fresh one replaces it. A
                // source not yet cancelled is reused.
                if (_cts.IsCancellationRequested)
                {
                    _cts.Dispose();
                    _cts = new CancellationTokenSource();
                }
                token = _cts.Token;
            }
            // The token also goes to Task.Run, so a cancel before the task starts leaves it
            // cancelled without running Extract.
            return Task.Run(() => Extract(zipFilePath, destinationPath, password, token), token);
        }

        /// <summary>
        /// Stops a running extraction; what was written so far stays.
        /// </summary>
        public void Cancel()
        {
            lock (_sync)
            {
                try
                {
                    // Cancel after Dispose throws ObjectDisposedException, which is swallowed so
                    // Cancel then does nothing.
                    _cts.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private void Extract(string zipFilePath, string destinationPath, string password, CancellationToken token)
        {
            Report(0, null);
            var root = Path.GetFullPath(destinationPath);
            // The trailing separator keeps a sibling such as C:\out2 from passing the prefix check
            // for C:\out.
            var rootWithSeparator = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);

            using (var zip = new ZipFile(zipFilePath))
            {
                var entries = zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().ToList();
                // Checked before anything is written, so a protected archive without a password
                // fails without touching the target folder.
                if (entries.Any(e => e.IsCrypted) && string.IsNullOrEmpty(password))
                    throw new UnauthorizedAccessException("The archive is password protected.");
                if (!string.IsNullOrEmpty(password))
                    zip.Password = password;

                // Only file entries count toward the total, and negative sizes count as 0.
                var total = entries.Where(e => e.IsFile).Sum(e => Math.Max(0, e.Size));
                long written = 0;
                var buffer = new byte[81920];
                foreach (var entry in entries)
                {
                    token.ThrowIfCancellationRequested();
                    // Backslashes become slashes and leading slashes are dropped, so "/etc/x"
                    // lands under root. GetFullPath resolves ".." parts before the containment
                    // check.
                    var target = Path.GetFullPath(Path.Combine(root, entry.Name.Replace('\\', '/').TrimStart('/')));
                    // The root folder itself is also accepted as a target.
                    if (!target.StartsWith(rootWithSeparator, StringComparison.Ordinal) && target != root)
                        throw new InvalidDataException($"The archive entry \"{entry.Name}\" points outside the target folder.");

                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    // Entries that are neither a folder nor a file are skipped.
                    if (!entry.IsFile)
                        continue;

                    // Parent folders are created here because an archive need not hold an entry
                    // for each folder.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (var input = zip.GetInputStream(entry))
                    using (var output = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            token.ThrowIfCancellationRequested();
                            output.Write(buffer, 0, read);
                            written += read;
                            // Percent of all file bytes so far: 40960 of 163840 gives 25. The
                            // value is capped at 100 when entries inflate past their stated size,
                            // and it is 0 when the total is 0.
                            Report(total > 0 ? Math.Min(100f, written * 100f / total) : 0f, entry.Name);
                        }
                    }
                    try
                    {
                        // The timestamp is best effort; a failure to set it does not stop the
                        // extraction.
                        File.SetLastWriteTime(target, entry.DateTime);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Reached only when every entry is done; a cancel or an error throws before this.
            Report(100f, null);
        }

        private void Report(float progress, string entry)
        {
            // Stored before the event is raised, so Progress already shows the new value inside
            // handlers.
            _progress = progress;
            try
            {
                // A handler's exception is logged and dropped so it cannot end the extraction.
                ProgressUpdated?.Invoke(this, new ExtractionProgressEventArgs(progress, entry));
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Extraction progress handler failed");
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _cts.Dispose();
            }
        }
    }
}
