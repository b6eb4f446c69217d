/*
 * Limits reads from another stream to a fixed number of bytes, counted from wherever that stream
 * is positioned. Used for ranged reads over a file stream that was seeked first. Read and
 * ReadAsync cut each request down to what is left of the limit and count what the inner stream
 * returns. Once the limit is reached, both return 0, which callers take as end of stream even if
 * the inner stream has more data.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// Read-only view of the next <c>length</c> bytes of another stream; disposing it disposes
    /// the inner stream.
    /// </summary>
    public class BoundedReadStream : Stream
    {
        private readonly Stream _inner;
        private readonly long _length;
        private long _position;

        public BoundedReadStream(Stream inner, long length)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
            // A negative length is stored as 0, so every read returns 0 at once.
            _length = length < 0 ? 0 : length;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => _length;

        public override long Position
        {
            get => _position;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Example: with a limit of 100, 90 bytes already read and a count of 4096, allowed is
            // 10. The minimum fits in an int because count is an int.
            var allowed = (int)Math.Min(count, _length - _position);
            if (allowed <= 0)
                return 0;
            var read = _inner.Read(buffer, offset, allowed);
            // Position grows by what actually came back, which may be less than allowed; the next
            // call asks for the rest.
            _position += read;
            return read;
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            var allowed = (int)Math.Min(count, _length - _position);
            if (allowed <= 0)
                return 0;
            var read = await _inner.ReadAsync(buffer, offset, allowed, cancellationToken).ConfigureAwait(false);
            _position += read;
            return read;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
