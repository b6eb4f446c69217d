/*
 * Passes data from one writer thread to one reader through a single 1 MiB block. A Write waits
 * until the buffer is empty, fills it and marks it ready. A Read waits until a block is ready,
 * copies from it and hands the buffer back once drained. Both waits poll every 30 ms and end when
 * Close is called. Writing the declared length closes the stream itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Services;

namespace FTP
{
    public class FtpStream : Stream
    {
        /// <summary>
        /// Holds exactly one written block. Write copies to its start, so a block must fit in 1
        /// MiB.
        /// </summary>
        private readonly byte[] _buffer;
        private readonly long _length;
        private int _readOffset;
        private int _writeOffset;
        private long _bytesRead;
        private long _bytesWritten;
        private long _position;
        private bool _canceled;
        /// <summary>
        /// True while the buffer is empty and open to the writer; false while it holds unread data.
        /// </summary>
        private bool _writeAvailable = true;

        public FtpStream(long length)
        {
            _length = length;
            _writeOffset = 0;
            _buffer = new byte[1024 * 1024];
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => _length;

        public override long Position
        {
            // Reports bytes written, not bytes read.
            get => _bytesWritten;
            set => _position = value;
        }

        public override void Flush()
        { }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return offset;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Once the declared length has been delivered, Read returns 0 to signal the end.
            if (_bytesRead == _length)
                return 0;
            // Waits for a block to be written or for Close. After Close, any data already buffered
            // is still read.
            while (_writeAvailable && !_canceled)
            {
                Thread.Sleep(30);
            }
            // Closed with nothing left before the declared length: the download failed.
            if (_writeAvailable)
                throw new IOException("The download ended before the whole file was read.");
            // Example: with a 1000-byte block and count 400, successive reads return 400, 400,
            // then 200. The length check also trims a block that runs past the declared length.
            var r = Math.Min(count, _writeOffset - _readOffset);
            if (r + _bytesRead > _length)
            {
                r = (int)(_length - _bytesRead);
            }
            Buffer.BlockCopy(_buffer, _readOffset, buffer, offset, r);
            _readOffset += r;
            _bytesRead += r;
            // When the block is drained, the offsets reset and the writer may fill the buffer
            // again.
            if (_readOffset == _writeOffset)
            {
                _readOffset = 0;
                _writeOffset = 0;
                _writeAvailable = true;
            }
            return r;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The lock orders concurrent writers. The reader does not take it and relies on the
            // flag alone.
            lock (this)
            {
                while (!_writeAvailable && !_canceled)
                {
                    Thread.Sleep(30);
                }
                if (_canceled)
                {
                    throw new OperationCanceledException("Upload has been cancelled.");
                }
                Buffer.BlockCopy(buffer, offset, _buffer, 0, count);
                _writeOffset = count;
                _bytesWritten += count;
                _writeAvailable = false;
                // With all declared bytes written, Close ends the reader's wait. The reader then
                // drains what is left.
                if (_bytesWritten >= _length)
                    Close();
            }
        }

        public override void Close()
        {
            // Setting this flag frees both wait loops. A later Write throws, and Read returns what
            // was buffered.
            _canceled = true;
            base.Close();
        }
    }
}
