using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DalmeLio.Transfers.Encryption.Crypto
{
    /// <summary>
    /// The encrypted file format (.ftpiex) of encrypted copies. A container is an 80-byte header
    /// followed by the content cut into 64 KiB chunks, each sealed with AES-256-GCM and carrying
    /// its own 16-byte tag, so any byte range can be encrypted or decrypted on its own.
    /// <para>
    /// Header: "DLMENC", version 1, flags 0, PBKDF2-SHA256 iteration count (int32), chunk size
    /// (int32), plaintext size (int64), 16-byte salt, 8-byte nonce prefix, and a 32-byte
    /// HMAC-SHA256 of the first 48 header bytes under the derived key, which tells a wrong
    /// password from a damaged file. A chunk's nonce is the prefix plus its index; its associated
    /// data are the first 48 header bytes, its index and whether it is the last chunk, so chunks
    /// cannot be reordered, cut off or moved to another container. An empty file still has one
    /// (empty) chunk.
    /// </para>
    /// </summary>
    public static class DalmelioEncryptionContainer
    {
        /// <summary>
        /// File name extension of a container, without the dot.
        /// </summary>
        public const string EncryptionExtension = "ftpiex";

        public const int HeaderSize = 80;

        public const int DefaultChunkSize = 64 * 1024;

        public const int TagSize = 16;

        private const int KeySize = 32;
        private const int SaltSize = 16;
        private const int NoncePrefixSize = 8;
        private const int AuthenticatedHeaderSize = 48;
        private const byte Version = 1;
        private const int MinIterations = 1000;
        private const int MaxIterations = 10_000_000;

        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("DLMENC");
        private static readonly byte[] KeyCheckLabel = Encoding.ASCII.GetBytes("DalmeLio.KeyCheck");

        /// <summary>
        /// True when the name carries the container extension.
        /// </summary>
        public static bool IsEncrypted(string name)
        {
            return !string.IsNullOrEmpty(name)
                   && name.EndsWith("." + EncryptionExtension, StringComparison.InvariantCultureIgnoreCase)
                   && name.Length > EncryptionExtension.Length + 1;
        }

        /// <summary>
        /// The name an encrypted copy of <paramref name="name"/> gets.
        /// </summary>
        public static string GetEncryptedName(string name)
        {
            return IsEncrypted(name) ? name : name + "." + EncryptionExtension;
        }

        /// <summary>
        /// The name a decrypted copy gets: the container extension is taken off.
        /// </summary>
        public static string GetDecryptedName(string name)
        {
            return IsEncrypted(name) ? name.Substring(0, name.Length - EncryptionExtension.Length - 1) : name;
        }

        /// <summary>
        /// An encrypted name for <paramref name="baseName"/> that none of
        /// <paramref name="existingNames"/> has, numbering it "name (2).ftpiex" and on when needed.
        /// </summary>
        public static string GetUniqueEncryptedName(string baseName, IEnumerable<string> existingNames)
        {
            var stem = GetDecryptedName(string.IsNullOrWhiteSpace(baseName) ? "file" : baseName);
            var taken = new HashSet<string>((existingNames ?? Enumerable.Empty<string>()).Where(n => n != null), StringComparer.InvariantCultureIgnoreCase);
            var candidate = GetEncryptedName(stem);
            for (var i = 2; taken.Contains(candidate); i++)
            {
                candidate = GetEncryptedName($"{stem} ({i})");
            }
            return candidate;
        }

        /// <summary>
        /// True when the local file starts with the container's magic bytes.
        /// </summary>
        public static bool HasContainerMagic(string localPath)
        {
            try
            {
                if (string.IsNullOrEmpty(localPath) || !File.Exists(localPath))
                    return false;
                using (var stream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var head = new byte[Magic.Length];
                    var read = 0;
                    while (read < head.Length)
                    {
                        var n = stream.Read(head, read, head.Length - read);
                        if (n <= 0)
                            return false;
                        read += n;
                    }
                    return head.AsSpan().SequenceEqual(Magic);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Size of the container for a plaintext of the given size.
        /// </summary>
        public static long GetEncryptedSize(long plaintextSize, int chunkSize = DefaultChunkSize)
        {
            return HeaderSize + plaintextSize + ChunkCount(plaintextSize, chunkSize) * (long)TagSize;
        }

        /// <summary>
        /// A new plan with its own salt and key; its header is fixed from here on.
        /// </summary>
        public static EncryptionPlan CreateEncryptionPlan(long plaintextSize, string password, int kdfIterations)
        {
            if (plaintextSize < 0)
                throw new ArgumentOutOfRangeException(nameof(plaintextSize));
            if (string.IsNullOrEmpty(password))
                throw new ArgumentException("A password is required.", nameof(password));
            if (kdfIterations < MinIterations)
                kdfIterations = MinIterations;

            var salt = RandomNumberGenerator.GetBytes(SaltSize);
            var prefix = RandomNumberGenerator.GetBytes(NoncePrefixSize);
            var key = DeriveKey(password, salt, kdfIterations);

            var header = new byte[HeaderSize];
            Magic.CopyTo(header, 0);
            header[6] = Version;
            header[7] = 0;
            BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(8), kdfIterations);
            BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(12), DefaultChunkSize);
            BinaryPrimitives.WriteInt64LittleEndian(header.AsSpan(16), plaintextSize);
            salt.CopyTo(header, 24);
            prefix.CopyTo(header, 40);
            ComputeKeyCheck(key, header).CopyTo(header, AuthenticatedHeaderSize);

            return new EncryptionPlan(header, key, plaintextSize, DefaultChunkSize);
        }

        /// <summary>
        /// Reads the header from the start of <paramref name="head"/> and derives the key.
        /// Throws InvalidDataException when the data is no container or the password is wrong.
        /// </summary>
        public static DecryptionPlan CreateDecryptionPlan(Stream head, string password)
        {
            if (head == null)
                throw new ArgumentNullException(nameof(head));

            var header = new byte[HeaderSize];
            var read = 0;
            while (read < HeaderSize)
            {
                var n = head.Read(header, read, HeaderSize - read);
                if (n <= 0)
                    break;
                read += n;
            }

            if (read < Magic.Length || !header.AsSpan(0, Magic.Length).SequenceEqual(Magic))
                throw new InvalidDataException("The file is not an encrypted DalmeLio container.");
            if (read < HeaderSize)
                throw new InvalidDataException("The encrypted container is damaged: its header is incomplete.");
            if (header[6] != Version)
                throw new InvalidDataException($"The encrypted container has format version {header[6]}, which this version cannot read.");

            var iterations = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(8));
            var chunkSize = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(12));
            var plaintextSize = BinaryPrimitives.ReadInt64LittleEndian(header.AsSpan(16));
            if (iterations < MinIterations || iterations > MaxIterations || chunkSize <= 0 || chunkSize > 64 * 1024 * 1024 || plaintextSize < 0)
                throw new InvalidDataException("The encrypted container is damaged: its header holds invalid values.");
            if (string.IsNullOrEmpty(password))
                throw new InvalidDataException("A password is required to decrypt the file.");

            var salt = header.AsSpan(24, SaltSize).ToArray();
            var key = DeriveKey(password, salt, iterations);
            var expected = ComputeKeyCheck(key, header);
            if (!CryptographicOperations.FixedTimeEquals(expected, header.AsSpan(AuthenticatedHeaderSize, KeySize)))
                throw new InvalidDataException("The password is wrong or the encrypted file is damaged.");

            return new DecryptionPlan(header, key, plaintextSize, chunkSize);
        }

        /// <summary>
        /// Encrypts <paramref name="size"/> bytes of <paramref name="input"/> into
        /// <paramref name="output"/>.
        /// </summary>
        public static void Encrypt(Stream input, long size, Stream output, string password, int kdfIterations)
        {
            var plan = CreateEncryptionPlan(size, password, kdfIterations);
            var reader = new SequentialReader(input);
            using (var range = plan.OpenRangeStream(0, plan.EncryptedSize, reader.Read, null))
            {
                range.CopyTo(output);
            }
        }

        /// <summary>
        /// Decrypts a whole container from <paramref name="input"/> into <paramref name="output"/>.
        /// </summary>
        public static void Decrypt(Stream input, Stream output, string password)
        {
            var plan = CreateDecryptionPlan(input, password);
            var reader = new SequentialReader(input, HeaderSize);
            using (var range = plan.OpenRangeStream(0, plan.PlaintextSize, reader.Read, null))
            {
                range.CopyTo(output);
            }
        }

        internal static long ChunkCount(long plaintextSize, int chunkSize)
        {
            return Math.Max(1, (plaintextSize + chunkSize - 1) / chunkSize);
        }

        private static byte[] DeriveKey(string password, byte[] salt, int iterations)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, iterations, HashAlgorithmName.SHA256, KeySize);
        }

        private static byte[] ComputeKeyCheck(byte[] key, byte[] header)
        {
            using (var hmac = new HMACSHA256(key))
            {
                var data = new byte[KeyCheckLabel.Length + AuthenticatedHeaderSize];
                KeyCheckLabel.CopyTo(data, 0);
                Buffer.BlockCopy(header, 0, data, KeyCheckLabel.Length, AuthenticatedHeaderSize);
                return hmac.ComputeHash(data);
            }
        }

        /// <summary>
        /// What both plans share: the header, the key and the chunk layout.
        /// </summary>
        public abstract class ContainerPlan
        {
            private readonly byte[] _header;
            private readonly byte[] _key;

            internal ContainerPlan(byte[] header, byte[] key, long plaintextSize, int chunkSize)
            {
                _header = header;
                _key = key;
                PlaintextSize = plaintextSize;
                ChunkSize = chunkSize;
                ChunkCount = DalmelioEncryptionContainer.ChunkCount(plaintextSize, chunkSize);
                EncryptedSize = HeaderSize + plaintextSize + ChunkCount * (long)TagSize;
            }

            public long PlaintextSize { get; }

            public long EncryptedSize { get; }

            public int ChunkSize { get; }

            public long ChunkCount { get; }

            /// <summary>
            /// A copy of the container header.
            /// </summary>
            public byte[] Header => (byte[])_header.Clone();

            internal byte[] HeaderBytes => _header;

            internal int PlainChunkLength(long index)
            {
                return (int)Math.Min(ChunkSize, PlaintextSize - index * ChunkSize);
            }

            internal long PlainChunkOffset(long index) => index * ChunkSize;

            internal long SealedChunkOffset(long index) => HeaderSize + index * (long)(ChunkSize + TagSize);

            internal AesGcm CreateCipher() => new AesGcm(_key, TagSize);

            internal byte[] Seal(AesGcm cipher, long index, byte[] plain)
            {
                var sealedChunk = new byte[plain.Length + TagSize];
                cipher.Encrypt(Nonce(index), plain, sealedChunk.AsSpan(0, plain.Length), sealedChunk.AsSpan(plain.Length, TagSize), Aad(index));
                return sealedChunk;
            }

            internal byte[] Open(AesGcm cipher, long index, byte[] sealedChunk)
            {
                var expected = PlainChunkLength(index) + TagSize;
                if (sealedChunk.Length != expected)
                    throw new InvalidDataException($"The encrypted file is damaged: chunk {index} is {sealedChunk.Length} bytes instead of {expected}.");
                var plain = new byte[sealedChunk.Length - TagSize];
                try
                {
                    cipher.Decrypt(Nonce(index), sealedChunk.AsSpan(0, plain.Length), sealedChunk.AsSpan(plain.Length, TagSize), plain, Aad(index));
                }
                catch (CryptographicException ex)
                {
                    throw new InvalidDataException($"The encrypted file is damaged: chunk {index} does not authenticate.", ex);
                }
                return plain;
            }

            private byte[] Nonce(long index)
            {
                var nonce = new byte[12];
                Buffer.BlockCopy(_header, 40, nonce, 0, NoncePrefixSize);
                BinaryPrimitives.WriteUInt32BigEndian(nonce.AsSpan(NoncePrefixSize), checked((uint)index));
                return nonce;
            }

            private byte[] Aad(long index)
            {
                var aad = new byte[AuthenticatedHeaderSize + 9];
                Buffer.BlockCopy(_header, 0, aad, 0, AuthenticatedHeaderSize);
                BinaryPrimitives.WriteInt64LittleEndian(aad.AsSpan(AuthenticatedHeaderSize), index);
                aad[AuthenticatedHeaderSize + 8] = (byte)(index == ChunkCount - 1 ? 1 : 0);
                return aad;
            }
        }

        /// <summary>
        /// Encrypts one file: its bytes come in through a read delegate over the plaintext and any
        /// range of the container comes out.
        /// </summary>
        public sealed class EncryptionPlan : ContainerPlan
        {
            internal EncryptionPlan(byte[] header, byte[] key, long plaintextSize, int chunkSize)
                : base(header, key, plaintextSize, chunkSize)
            {
            }

            /// <summary>
            /// The whole container in memory.
            /// </summary>
            public byte[] EncryptAll(Func<long, int, byte[]> readPlaintext)
            {
                if (EncryptedSize > int.MaxValue)
                    throw new NotSupportedException("The file is too large to be encrypted in memory; use a ranged read.");
                using (var stream = OpenRangeStream(0, EncryptedSize, readPlaintext, null))
                {
                    var result = new byte[EncryptedSize];
                    var done = 0;
                    int read;
                    while (done < result.Length && (read = stream.Read(result, done, result.Length - done)) > 0)
                        done += read;
                    return result;
                }
            }

            /// <summary>
            /// Container bytes [offset, offset + length); <paramref name="owner"/>, when given, is
            /// disposed with the stream.
            /// </summary>
            public Stream OpenRangeStream(long offset, long length, Func<long, int, byte[]> readPlaintext, IDisposable owner)
            {
                return new PlanRangeStream(this, offset, length, owner, EncryptedSize, (cipher, position) => ProduceSealed(cipher, position, readPlaintext));
            }

            /// <summary>
            /// The piece of the container that holds <paramref name="position"/>: the header or a
            /// whole sealed chunk, with the offset it starts at.
            /// </summary>
            private (long Start, byte[] Data) ProduceSealed(AesGcm cipher, long position, Func<long, int, byte[]> readPlaintext)
            {
                if (position < HeaderSize)
                    return (0, HeaderBytes);
                var index = (position - HeaderSize) / (ChunkSize + TagSize);
                var length = PlainChunkLength(index);
                var plain = length == 0 ? Array.Empty<byte>() : readPlaintext(PlainChunkOffset(index), length);
                if (plain.Length != length)
                    throw new EndOfStreamException($"The source gave {plain.Length} of {length} bytes for chunk {index}.");
                return (SealedChunkOffset(index), Seal(cipher, index, plain));
            }
        }

        /// <summary>
        /// Decrypts one container: its bytes come in through a read delegate over the container
        /// and any range of the plaintext comes out.
        /// </summary>
        public sealed class DecryptionPlan : ContainerPlan
        {
            internal DecryptionPlan(byte[] header, byte[] key, long plaintextSize, int chunkSize)
                : base(header, key, plaintextSize, chunkSize)
            {
            }

            /// <summary>
            /// The whole plaintext in memory.
            /// </summary>
            public byte[] DecryptAll(Func<long, int, byte[]> readEncrypted)
            {
                if (PlaintextSize > int.MaxValue)
                    throw new NotSupportedException("The file is too large to be decrypted in memory; use a ranged read.");
                using (var stream = OpenRangeStream(0, PlaintextSize, readEncrypted, null))
                {
                    var result = new byte[PlaintextSize];
                    var done = 0;
                    int read;
                    while (done < result.Length && (read = stream.Read(result, done, result.Length - done)) > 0)
                        done += read;
                    return result;
                }
            }

            /// <summary>
            /// Plaintext bytes [offset, offset + length); <paramref name="owner"/>, when given, is
            /// disposed with the stream.
            /// </summary>
            public Stream OpenRangeStream(long offset, long length, Func<long, int, byte[]> readEncrypted, IDisposable owner)
            {
                return new PlanRangeStream(this, offset, length, owner, PlaintextSize, (cipher, position) => ProducePlain(cipher, position, readEncrypted));
            }

            private (long Start, byte[] Data) ProducePlain(AesGcm cipher, long position, Func<long, int, byte[]> readEncrypted)
            {
                var index = position / ChunkSize;
                var sealedLength = PlainChunkLength(index) + TagSize;
                var sealedChunk = readEncrypted(SealedChunkOffset(index), sealedLength);
                return (PlainChunkOffset(index), Open(cipher, index, sealedChunk));
            }
        }

        /// <summary>
        /// Forward-only stream over a range of a produced byte sequence; each piece (a chunk or
        /// the header) is produced once when the reading reaches it.
        /// </summary>
        private sealed class PlanRangeStream : Stream
        {
            private readonly ContainerPlan _plan;
            private readonly long _end;
            private readonly IDisposable _owner;
            private readonly Func<AesGcm, long, (long Start, byte[] Data)> _produce;
            private AesGcm _cipher;
            private long _position;
            private long _start;
            private long _pieceStart;
            private byte[] _piece;

            public PlanRangeStream(ContainerPlan plan, long offset, long length, IDisposable owner, long totalSize,
                Func<AesGcm, long, (long Start, byte[] Data)> produce)
            {
                if (offset < 0 || length < 0 || offset + length > totalSize)
                    throw new ArgumentOutOfRangeException(nameof(offset), $"The range {offset}+{length} lies outside the {totalSize} bytes.");
                _plan = plan;
                _start = offset;
                _position = offset;
                _end = offset + length;
                _owner = owner;
                _produce = produce;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => _end - _start;

            public override long Position
            {
                get => _position - _start;
                set => throw new NotSupportedException();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (count <= 0 || _position >= _end)
                    return 0;
                if (_piece == null || _position < _pieceStart || _position >= _pieceStart + _piece.Length)
                {
                    _cipher ??= _plan.CreateCipher();
                    var (start, data) = _produce(_cipher, _position);
                    _pieceStart = start;
                    _piece = data;
                    if (_position >= _pieceStart + _piece.Length)
                        return 0;
                }
                var inPiece = (int)(_position - _pieceStart);
                var take = (int)Math.Min(Math.Min(count, _piece.Length - inPiece), _end - _position);
                Buffer.BlockCopy(_piece, inPiece, buffer, offset, take);
                _position += take;
                return take;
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
                {
                    _cipher?.Dispose();
                    _cipher = null;
                    _owner?.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Serves in-order reads of a plain stream to the plans.
        /// </summary>
        private sealed class SequentialReader
        {
            private readonly Stream _stream;
            private long _position;

            public SequentialReader(Stream stream, long position = 0)
            {
                _stream = stream;
                _position = position;
            }

            public byte[] Read(long offset, int count)
            {
                if (offset != _position)
                    throw new InvalidOperationException("The stream can only be read in order.");
                var result = new byte[count];
                var done = 0;
                while (done < count)
                {
                    var read = _stream.Read(result, done, count - done);
                    if (read <= 0)
                        break;
                    done += read;
                }
                _position += done;
                return done == count ? result : result.AsSpan(0, done).ToArray();
            }
        }
    }
}
