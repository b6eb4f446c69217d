/*
 * Wraps a readable stream and reports itself as seekable, keeping its own position count that Read
 * and Write advance by the bytes moved through the inner stream. Only a seek to offset 0 from the
 * beginning is accepted, and it only zeroes that count. Disposing the wrapper disposes the inner
 * stream.
 */
using System;
using System.IO;

namespace DalmeLio.Core.Base
{
    public class SeekableStream : Stream
    {
        readonly Stream _innerStream;
        long _position;
        bool _disposed;

        public SeekableStream(Stream innerStream)
        {
            _innerStream = innerStream ?? throw new ArgumentNullException(nameof(innerStream));
            // Write-only streams are rejected here; writes are still passed through when the inner
            // stream allows them.
            if (!_innerStream.CanRead)
            {
                throw new NotSupportedException("Stream must support reading.");
            }

            _position = 0;
            _disposed = false;
        }

        public override bool CanRead => !_disposed && _innerStream.CanRead;

        /// <summary>
        /// Reports true until disposal even though Seek accepts only the rewind-to-start case.
        /// </summary>
        public override bool CanSeek => !_disposed;

        public override bool CanWrite => !_disposed && _innerStream.CanWrite;

        public override long Length => _innerStream.Length;

        public override long Position
        {
            get => _position;

            set => throw new NotSupportedException("Setting Position is not supported for SeekableWrapperStream.");
        }

        public override void Flush()
        {
            ThrowIfDisposed();
            _innerStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            ThrowIfDisposed();
            int bytesRead = _innerStream.Read(buffer, offset, count);
            // A return of 0 at end of stream leaves the position unchanged; reading 100 bytes from
            // position 50 moves it to 150.
            _position += bytesRead;
            return bytesRead;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            ThrowIfDisposed();

            // Only seeking back to the beginning of the stream is supported.
            if (origin == SeekOrigin.Begin && offset == 0 /* begin */)
            {
                // The inner stream is not moved; only the counted position goes back to 0.
                _position = 0;
                return _position;
            }

            throw new NotSupportedException("Seek is only supported for seeking to the beginning.");
        }

        public override void SetLength(long value)
        {
            ThrowIfDisposed();
            throw new NotSupportedException("SetLength is not supported for SeekableWrapperStream.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            ThrowIfDisposed();
            _innerStream.Write(buffer, offset, count);
            // Advances by the full count, since Stream.Write either writes every byte or throws.
            _position += count;
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The inner stream is disposed only on an explicit Dispose; the flag makes
                // repeated calls do nothing.
                if (disposing)
                {
                    _innerStream.Dispose();
                }

                _disposed = true;
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(SeekableStream), "Cannot access a disposed stream.");
            }
        }
    }
}
