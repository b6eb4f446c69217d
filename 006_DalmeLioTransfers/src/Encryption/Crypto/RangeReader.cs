using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DalmeLio.Transfers.Encryption.Crypto
{
    /// <summary>
    /// Random-access reads of one file through a TransferApi, for the crypto plans: ReadBytes
    /// returns the bytes at an offset, cut at the file size. Reads ahead in windows so that the
    /// plans' small sequential reads do not each become a request. Ranged sources are read with
    /// ranged requests; other sources with one front-to-back stream that is reopened when a read
    /// goes backwards. Synchronous by design: the plans call it from worker threads.
    /// </summary>
    public sealed class RangeReader : IDisposable
    {
        /// <summary>
        /// Bytes fetched per request beyond what a read asks for.
        /// </summary>
        private const int WindowSize = 4 * 1024 * 1024;

        private readonly TransferApiBase _api;
        private readonly TransferFile _file;
        private readonly long _size;
        private readonly object _sync = new object();

        private byte[] _window = Array.Empty<byte>();
        private long _windowStart;

        private Stream _sequential;
        private long _sequentialPosition;
        private bool _disposed;

        public RangeReader(TransferApiBase api, TransferFile file, long size)
        {
            _api = api ?? throw new ArgumentNullException(nameof(api));
            _file = file ?? throw new ArgumentNullException(nameof(file));
            _size = size;
        }

        /// <summary>
        /// Size of the file as given; reads never go past it.
        /// </summary>
        public long Size => _size;

        /// <summary>
        /// Up to <paramref name="count"/> bytes from <paramref name="offset"/>; fewer only at the
        /// end of the file.
        /// </summary>
        public byte[] ReadBytes(long offset, int count)
        {
            if (offset < 0)
                throw new ArgumentOutOfRangeException(nameof(offset));
            lock (_sync)
            {
                if (_disposed)
                    throw new ObjectDisposedException(nameof(RangeReader));

                var available = (int)Math.Max(0, Math.Min(count, _size - offset));
                var result = new byte[available];
                var done = 0;
                while (done < available)
                {
                    var position = offset + done;
                    if (position < _windowStart || position >= _windowStart + _window.Length)
                        Fill(position, available - done);
                    var inWindow = (int)(position - _windowStart);
                    var take = Math.Min(available - done, _window.Length - inWindow);
                    if (take <= 0)
                        throw new EndOfStreamException($"{_file.Name} ended at {position} of {_size} bytes.");
                    Buffer.BlockCopy(_window, inWindow, result, done, take);
                    done += take;
                }
                return result;
            }
        }

        private void Fill(long position, int wanted)
        {
            var length = (int)Math.Min(Math.Max(wanted, WindowSize), _size - position);
            var buffer = new byte[length];
            if (_api.SupportsChunkedDownload)
            {
                using (var stream = Wait(_api.GetDownloadStream(_file, position, length)))
                {
                    ReadFully(stream, buffer, length);
                }
            }
            else
            {
                if (_sequential == null || position < _sequentialPosition)
                {
                    _sequential?.Dispose();
                    _sequential = Wait(_api.GetDownloadStream(_file));
                    _sequentialPosition = 0;
                }
                var skip = new byte[81920];
                while (_sequentialPosition < position)
                {
                    var read = _sequential.Read(skip, 0, (int)Math.Min(skip.Length, position - _sequentialPosition));
                    if (read <= 0)
                        throw new EndOfStreamException($"{_file.Name} ended at {_sequentialPosition} of {_size} bytes.");
                    _sequentialPosition += read;
                }
                ReadFully(_sequential, buffer, length);
                _sequentialPosition += length;
            }
            _window = buffer;
            _windowStart = position;
        }

        private void ReadFully(Stream stream, byte[] buffer, int length)
        {
            var total = 0;
            while (total < length)
            {
                var read = stream.Read(buffer, total, length - total);
                if (read <= 0)
                    throw new EndOfStreamException($"{_file.Name} ended before the expected {_size} bytes.");
                total += read;
            }
        }

        private static T Wait<T>(Task<T> task)
        {
            // The plans run on worker threads, so waiting here cannot block a UI thread.
            return task.ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed)
                    return;
                _disposed = true;
                _sequential?.Dispose();
                _sequential = null;
                _window = Array.Empty<byte>();
            }
        }
    }
}
