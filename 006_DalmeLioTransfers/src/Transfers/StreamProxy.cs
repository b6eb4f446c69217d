/*
 * Wraps another stream and passes reads, writes, seeking, position, timeouts and flushing straight
 * through to it. Only Length differs: it reports a length given at construction, so a caller can
 * learn the size even when the wrapped stream cannot seek. The wrapper holds no buffer or position
 * of its own. Closing the proxy also closes the wrapped stream.
 */
using System;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// Used to pass stream to SSH library in order to tell it its length if it is provided. 
    /// SSH provides improved upload progress indicator if it knows length.
    /// </summary>
    public class StreamProxy : System.IO.Stream
    {
        private readonly System.IO.Stream _base;
        /// <summary>
        /// A value of -1 means no length was supplied, and Length then falls back to the wrapped
        /// stream.
        /// </summary>
        private readonly long length;

        public StreamProxy(System.IO.Stream stream, long length)
        {
            this._base = stream;
            this.length = length;
        }

        public override int ReadTimeout
        {
            get => _base.ReadTimeout;
            set => _base.ReadTimeout = value;
        }

        public override int WriteTimeout
        {
            get => _base.WriteTimeout;
            set => _base.WriteTimeout = value;
        }

        public override bool CanTimeout => _base.CanTimeout;

        public override bool CanRead => _base.CanRead;

        public override bool CanSeek => _base.CanSeek;

        public override bool CanWrite => _base.CanWrite;

        /// <summary>
        /// With length 500 this returns 500. With -1 and a seekable wrapped stream it returns that
        /// stream's Length. With -1 and a non-seekable one it returns -1 instead of asking the
        /// wrapped stream for a Length it cannot give.
        /// </summary>
        public override long Length => length != -1 ? length : (_base.CanSeek ? _base.Length : -1);

        public override long Position { get => _base.Position; set => _base.Position = value; }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            => _base.BeginRead(buffer, offset, count, callback, state);

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            => _base.BeginWrite(buffer, offset, count, callback, state);

        /// <summary>
        /// The wrapped stream is closed first, and then the Stream base close runs so the proxy's
        /// own dispose path also completes.
        /// </summary>
        public override void Close()
        {
            _base.Close();
            base.Close();
        }

        public override int EndRead(IAsyncResult asyncResult)
            => _base.EndRead(asyncResult);

        public override void EndWrite(IAsyncResult asyncResult)
            => _base.EndWrite(asyncResult);

        /// <summary>
        /// Because Equals is forwarded, proxy.Equals(wrappedStream) is true when the wrapped
        /// stream's own Equals treats itself as equal.
        /// </summary>
        public override bool Equals(object obj)
            => _base.Equals(obj);

        public override void Flush()
            => _base.Flush();

        public override int GetHashCode()
            => _base.GetHashCode();

        public override object InitializeLifetimeService()
            => _base.InitializeLifetimeService();

        public override int Read(byte[] buffer, int offset, int count)
            => _base.Read(buffer, offset, count);

        public override int ReadByte()
            => _base.ReadByte();

        public override long Seek(long offset, System.IO.SeekOrigin origin)
            => _base.Seek(offset, origin);

        public override void SetLength(long value)
            => _base.SetLength(value);

        public override string ToString()
            => _base.ToString();

        public override void Write(byte[] buffer, int offset, int count)
            => _base.Write(buffer, offset, count);

        public override void WriteByte(byte value)
            => _base.WriteByte(value);
    }
}
