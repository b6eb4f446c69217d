using System;
using System.Globalization;
using DalmeLio.Transfers.EventArgs;
using DalmeLio.Transfers.Transfers;

namespace DalmeLio.Cli.Misc
{
    /// <summary>
    /// Shows a transfer's progress on one stderr line while it runs (not in --json mode and not
    /// when stderr is redirected).
    /// </summary>
    public sealed class ProgressReporter : IDisposable
    {
        private readonly Transfer _transfer;
        private readonly bool _enabled;
        private DateTime _lastWrite = DateTime.MinValue;
        private bool _written;

        public ProgressReporter(Transfer transfer)
        {
            _transfer = transfer;
            // Decided once here. In --json mode or with stderr redirected, events still arrive but
            // nothing is drawn.
            _enabled = !CliOutput.Json && !Console.IsErrorRedirected;
            _transfer.ProgressUpdated += OnProgressUpdated;
        }

        private void OnProgressUpdated(object sender, TransferProgressUpdatedEventArgs e)
        {
            // At most one line every 200 ms. Updates that come sooner are dropped, and Complete
            // draws the final state.
            if (!_enabled || (DateTime.UtcNow - _lastWrite).TotalMilliseconds < 200)
                return;
            _lastWrite = DateTime.UtcNow;
            Write();
        }

        private void Write()
        {
            var percent = _transfer.CurrentProgress;
            // The percentage is left out while progress is NaN.
            var text = (float.IsNaN(percent) ? "" : percent.ToString("0", CultureInfo.InvariantCulture) + "%  ") +
                       $"{Format.Size(_transfer.TransferredBytes)} / {Format.Size(_transfer.TotalSize)}  " +
                       $"{_transfer.UploadedFilesCount}/{_transfer.FilesCount} file(s)";
            // Event callbacks and Complete can both draw, so each write is made whole under the
            // lock.
            lock (this)
            {
                // \r returns to the start of the line. Padding to 60 columns covers what is left
                // of a longer earlier text.
                CliOutput.Err.Write("\r" + text.PadRight(60));
                _written = true;
            }
        }

        /// <summary>
        /// Writes the final state and ends the progress line.
        /// </summary>
        public void Complete()
        {
            // If nothing was ever drawn, no empty line is left behind.
            if (!_enabled || !_written)
                return;
            Write();
            CliOutput.Err.WriteLine();
        }

        public void Dispose()
        {
            // This only unsubscribes. Complete is what ends the progress line.
            _transfer.ProgressUpdated -= OnProgressUpdated;
        }
    }
}
