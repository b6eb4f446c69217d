/*
 * Pipes bytes from one writer thread to one reader thread through a queue of at most ten copied
 * chunks, for a payload whose total length is known up front. Write blocks while ten chunks are
 * waiting, and the stream closes itself once Length bytes have been written. Read hands out the
 * chunks piece by piece and returns 0 at the end. Fail records an error and closes the stream, so
 * a reader that would otherwise wait throws that error instead.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace SFTP
{
    public class SftpStream : Stream
    {
        private readonly long _length;
        private long _position;
        private long _writePosition;
        private bool _isClosed;
        private readonly BlockingCollection<byte[]> _buffers = new BlockingCollection<byte[]>(10);

        private byte[] _currentBuffer;
        private int _currentIndex;

        /// <summary>
        /// Volatile so the reader thread sees an error set by Fail on another thread.
        /// </summary>
        private volatile Exception _exception;

        public SftpStream(long length)
        {
            _length = length;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => _length;

        public override long Position
        {
            get => _position;
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_position >= _length)
                return 0;

            // A new chunk is taken only after the current one is used up. One Read never spans two
            // chunks, so it may return fewer bytes than count.
            if (_currentBuffer == null || _currentIndex >= _currentBuffer.Length)
            {
                // With an infinite timeout, TryTake returns false only once adding is complete and
                // the queue is empty, that is after Close or Fail.
                if (!_buffers.TryTake(out _currentBuffer, Timeout.Infinite))
                {
                    if (_exception != null)
                        throw _exception;
                    return 0;
                }
                _currentIndex = 0;
            }

            int bytesToRead = Math.Min(count, _currentBuffer.Length - _currentIndex);
            Buffer.BlockCopy(_currentBuffer, _currentIndex, buffer, offset, bytesToRead);
            _currentIndex += bytesToRead;
            _position += bytesToRead;

            return bytesToRead;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_isClosed)
                throw new OperationCanceledException("Cannot write to closed stream");

            // The caller's bytes are copied because the caller may reuse its array after Write
            // returns.
            byte[] chunk = new byte[count];
            Buffer.BlockCopy(buffer, offset, chunk, 0, count);
            _buffers.Add(chunk);
            _writePosition += count;

            // For a length of 100, writes of 60 and then 40 bytes close the stream after the
            // second write.
            if (_writePosition >= _length)
            {
                Close();
            }
        }

        public override void Close()
        {
            _isClosed = true;

            if (!_buffers.IsAddingCompleted)
                _buffers.CompleteAdding();

            base.Close();
        }

        public void Fail(Exception ex)
        {
            _exception = ex;
            // We need to signal that we are done so any blocked Read() or Write() doesn't hang
            Close();
        }
    }

}
