/*
 * Returns strings by integer id from an embedded resource stream, decoding each record on first
 * use and caching results in a concurrent dictionary. The first uncached lookup opens the stream
 * and reads either a shared key table or a key length. It then derives a stream key from a value
 * set in the static constructor, the IntegrityCheck token and the items of an IntSequence. Each
 * lookup turns the id into a stream position and reads a header that either redirects to another
 * id or gives the record length and flags. The bytes are then decoded with a chained generator.
 * Stream access happens under a lock on the cache; decoding runs outside that lock.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

static partial class ResourceStrings
{
    static short sharedKeyLength;
    static int integrityState;
    static byte[] publicKeyToken, sharedKey;

    /// <summary>
    /// Also serves as the lock object for every stream read and for releasing the reader, so all
    /// paths must lock this same instance.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache =
        new ConcurrentDictionary<int, string>();
    /// <summary>
    /// Consumed once: the first stream open copies it into the key and resets it to zero.
    /// </summary>
    static int seedAdjustment;
    /// <summary>
    /// The static constructor ORs 16 into it; the first stream open tests a mask against it to
    /// decide whether integrityState is overwritten.
    /// </summary>
    static m mode;
    /// <summary>
    /// Key derived on open and reused by later lookups while the reader stays open; its four bytes
    /// also mask per-record key bytes.
    /// </summary>
    static int streamKey;
    static ResourceReader reader;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static ResourceStrings()
    {
        // seedAdjustment gains a value computed only from these fixed locals, and mode gets 16
        // ORed in; both are read when the stream is first opened.
        int state = 993812344;
        int _ = 1216553503 - state;
        mode |= (m)16;
        seedAdjustment += -~-~~-(-~~(state + 1545306329 + _));
    }
    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string Lookup(int id)
    {
        string value;
        // Lock-free fast path; a miss decodes with storeResult true, so the result is cached
        // unless its record carries the no-cache flag.
        if (cache.TryGetValue(id, out value)) return value;
        return Lookup(id, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Lookup(int id, bool storeResult)
    {
        // Every constant in this method is combined with state and _, so changing either one
        // shifts every position, mask and comparison below.
        int state = -2049416511;
        int _ = -1157612350 ^ state;
        bool redirected = false;
        // The loop repeats only after a redirect header; on the next pass, a cached value for the
        // new id is returned at once.
        while (true)
        {
            string value;
            if (redirected && cache.TryGetValue(id, out value)) return value;

            int header, flags, integrity, expected, check;
            byte[] data, keyBytes, tokenBytes;
            bool lockTaken = false;
            ConcurrentDictionary<int, string> lockObject = cache;
            try
            {
                // Acquired with a flag, so the finally block releases the lock only if it was
                // actually taken.
                Monitor.Enter(lockObject, ref lockTaken);
                int key;
                // Null on first use and again after the reader is released once the cache reaches
                // 49 entries; either way, the stream is opened and the key derived here.
                if (reader == null)
                {
                    Assembly executingAssembly = Assembly.GetExecutingAssembly();
                    integrityState |= -993438906 - state - _;
                    // The resource name is assembled two characters per computed int, from its low
                    // and high 16 bits. The pairs alternate between low-first and high-first, and
                    // the last int adds only its low half, so the Append order matters.
                    StringBuilder nameBuilder = new StringBuilder();
                    int charPair = 1532452676 + state + _;
                    nameBuilder.Append((char)charPair).Append((char)(charPair >> 16));
                    charPair = -1693770558 ^ state ^ _;
                    nameBuilder.Append((char)(charPair >> 16)).Append((char)charPair);
                    charPair = 1728455870 - state + _;
                    nameBuilder.Append((char)charPair).Append((char)(charPair >> 16));
                    charPair = (state ^ -620618553) - _;
                    nameBuilder.Append((char)(charPair >> 16)).Append((char)charPair);
                    charPair = state + -1727718586 ^ _;
                    nameBuilder.Append((char)charPair).Append((char)(charPair >> 16));
                    charPair = 1191191746 - state + _;
                    nameBuilder.Append((char)charPair);
                    Stream resourceStream = executingAssembly.GetManifestResourceStream(nameBuilder.ToString());
                    reader = new ResourceReader(resourceStream);
                    // After its XOR, the first value is a table length. Zero means no shared
                    // table, and a second value becomes sharedKeyLength; otherwise sharedKey is
                    // filled by gu(tableLength).
                    short tableLength = (short)(reader.gq() ^ (short)~-(-~~-~-~(-1157595579 ^ state ^ _)));
                    if (tableLength == 0)
                    {
                        sharedKeyLength = (short)(reader.gq() ^ (short)~-(-~-~-~~-~(state + 995058534 + _)));
                    }
                    else sharedKey = reader.gu(tableLength);

                    AssemblyName assemblyName = GetAssemblyName(executingAssembly);
                    publicKeyToken = GetPublicKeyToken(assemblyName);
                    // seedAdjustment is zeroed right after use, so only the first derivation sees
                    // the static constructor's value.
                    key = seedAdjustment;
                    seedAdjustment = 0;
                    // Only the token's low 32 bits enter the key; a zero token leaves key
                    // unchanged at this step.
                    long token = IntegrityCheck.GetIntegrityToken();
                    key ^= (int)(uint)token;
                    key ^= state ^ -265041209 ^ _;
                    int seed = key;
                    int accumulator = 0;
                    // Each item from the sequence, whose limit is the current key, is folded into
                    // seed against a running accumulator; the final seed drives the adjustment
                    // added below.
                    y<int> enumerator = ((k<int>)new SequenceHelpers.IntSequence(state + -1191183552 - _) { limit = seed }).GetEnumerator();
                    try
                    {
                        while (((i)enumerator).__n2e03e5290506979c2c8da475())
                        {
                            int item = enumerator.__n2e03e5290506979c2c8da475();
                            seed ^= item - accumulator;
                            accumulator += seed >> 1;
                        }
                    }
                    finally
                    {
                        if (enumerator != null) enumerator.__n5afec6a27e578e0d05cd9d91();
                    }

                    // The product wraps in the default unchecked context, and % keeps the
                    // dividend's sign, so mixed can be negative.
                    int mixed = seed * (1191188843 - state + _) % (state ^ -1163431633 ^ _);
                    int adjustment = mixed - (state + -1650900857 + _) ^ 1127928453 - state - _;
                    key ^= 995764334 + state + _ + -~-~~-(-~~(1191183245 - state | _));
                    key ^= ~-(-~-~~-~-~((1013476651 ^ state) - _));
                    key += adjustment;
                    streamKey = key;
                    integrityState = integrityState & 1263484590 + state + _ ^ -995042488 - state - _;
                    // When none of the mask bits are present in mode, integrityState is replaced
                    // by a fixed value; otherwise it keeps the masked value from the line above.
                    if (((int)mode & ~-~-(-~-~~-~((1157612330 ^ state) + _))) == 0) integrityState = state + -1191144712 ^ _;
                }
                else key = streamKey;

                // A match makes every lookup return a fixed three-character string without reading
                // the stream.
                if (integrityState == -995005314 - state - _)
                {
                    char[] fallback = new char[3];
                    fallback[0] = (char)(state + -1191183462 ^ _);
                    fallback[1] = '0';
                    fallback[2] = (char)(1191183638 - state + _);
                    return new string(fallback);
                }

                // The record position is id XORed with key and two constants, so the same id lands
                // elsewhere if any key input changes.
                int offset = id ^ (-977348431 + state ^ _) ^ key;
                offset ^= -819192565 - state - _;
                reader.bm().Position = offset;
                // Key bytes come from the shared table when present. Otherwise their length is
                // sharedKeyLength or, when that is -1, a length stored in each record and XORed
                // with the offset.
                if (sharedKey != null) keyBytes = sharedKey;
                else
                {
                    short keyLength;
                    if (sharedKeyLength == -1)
                    {
                        keyLength = (short)(reader.gq() ^ 995018690 + state + _ ^ offset);
                    }
                    else keyLength = sharedKeyLength;

                    if (keyLength == 0) keyBytes = null;
                    else
                    {
                        keyBytes = reader.gu(keyLength);
                        // Key bytes are XORed with streamKey's bytes, least significant first, in
                        // a cycle of four; for example, index 5 uses bits 8 to 15.
                        for (int keyIndex = 0; keyIndex != keyBytes.Length; keyIndex = 1 + keyIndex)
                            keyBytes[keyIndex] ^= (byte)(streamKey >> ((keyIndex & 3) << 3));
                    }
                }

                header = reader.gr() ^ offset ^ ~-(-~-~~-~-~(state ^ 1301698563 ^ _)) ^ key;
                // This header value marks a redirect. Four bytes, combined most significant first
                // in the order 1, 3, 0, 2 and XORed with the negated key-derived value, become the
                // new id. Because id is reassigned, the decoded value is cached under the target
                // id, not the one requested.
                if (header == 995049274 + state + _)
                {
                    byte[] redirect = reader.gu(4);
                    id = -1301698561 ^ state ^ _ ^ key;
                    id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
                    redirected = true;
                    continue;
                }

                integrity = integrityState;
                expected = state + 996657090 + _;
                check = integrity - 12;
                flags = header;
                // flags keeps the full header. The masked header is the record's byte count and
                // also the bound of the token pass; it is the plain length when the record is
                // uncompressed.
                header &= -1224735555 - state ^ _;
                data = reader.gu(header);
                tokenBytes = publicKeyToken;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(lockObject);
            }

            // Three flag bits select single-byte characters, compression and skipping the cache.
            bool ascii = (flags & (state ^ 1694483260) + _) != 0;
            bool compressed = (flags & (956300098 + state ^ _)) != 0;
            bool noCache = (flags & (-83870526 ^ state) - _) != 0;
            // keyBytes[0], [1] and [2] are read here, so the key needs at least three bytes.
            byte keyPrefix = keyBytes[1];
            int dataLength = data.Length;
            // Parsed as (11 + dataLength) ^ (7 + keyPrefix); for example, length 5 and prefix 1
            // give 16 ^ 8 = 24. Each output then depends on the previous ciphertext byte, so
            // decoding must run in order from index 0.
            byte previous = (byte)(11 + dataLength ^ 7 + keyPrefix);
            uint lcg = (keyBytes[0] | (uint)keyBytes[2] << 8) + ((uint)previous << 3);
            ushort streamWord = 0;
            int position = 0;
            while (position < dataLength)
            {
                // The generator advances only at even positions; each 16-bit output gives its low
                // byte to the even position and its high byte to the next odd one.
                if ((1 & position) == 0)
                {
                    lcg = lcg * (uint)(-994869057 - state ^ _) + (uint)((1150689793 ^ state) + _);
                    streamWord = (ushort)(lcg >> 16);
                }

                byte streamByte = (byte)streamWord;
                streamWord >>= 8;
                byte cipherByte = data[position];
                // Precedence makes this keyPrefix ^ cipherByte ^ (previous + 3) ^ streamByte.
                data[position] = (byte)(keyPrefix ^ cipherByte ^ previous + 3 ^ streamByte);
                position = 1 + position;
                previous = cipherByte;
            }

            // When a public key token exists and integrity equals expected, each data byte is
            // XORed with a token byte rotated left by three bits, cycling every eight; for
            // example, 0x81 becomes 0x0C.
            if ((tokenBytes != null) != (integrity != expected))
            {
                for (int index = 0; index < header; index = 1 + index)
                {
                    byte keyByte = tokenBytes[7 & index];
                    keyByte = (byte)(keyByte << 3 | keyByte >> 5);
                    data[index] = (byte)(data[index] ^ keyByte);
                }
            }

            byte[] decoded;
            int length;
            if (!compressed)
            {
                decoded = data;
                length = header;
            }
            else
            {
                // A compressed record starts with its decoded length, taken from bytes 1, 0, 3, 2
                // (most significant first); decompression begins after them, at index 4.
                length = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                decoded = new byte[length];
                Decompress(data, 4, decoded);
            }

            // check is integrity minus 12, so this tests integrity == expected; otherwise even
            // ASCII-flagged data is read as UTF-16.
            if (ascii && check == expected - 12)
            {
                char[] chars = new char[length];
                for (int charIndex = 0; charIndex < length; charIndex++)
                    chars[charIndex] = (char)decoded[charIndex];
                value = new string(chars);
            }
            else
            {
                value = Encoding.Unicode.GetString(decoded, 0, decoded.Length);
            }

            // Shift binds looser than +, so the sum is shifted left by 5. The test below applies
            // the same form to expected - 12 with another constant; when they differ, the value is
            // replaced by a number built from id, header and check, formatted with a one-character
            // format string.
            check += state + -1191183423 - _ + (check & 3) << 5;
            if (check != expected - 12 + (1191183677 - state + _ + (expected - 12 & 3) << 5))
            {
                int number = id + header ^ (-1191333446 + state ^ _) ^ check & 1191184843 - state + _;
                StringBuilder formatBuilder = new StringBuilder();
                int formatChar = state + -1191183462 ^ _;
                formatBuilder.Append((char)(byte)formatChar);
                value = number.ToString(formatBuilder.ToString());
            }

            // The non-short-circuit & evaluates both operands. Values are interned before being
            // cached.
            if (!noCache & storeResult)
            {
                value = string.Intern(value);
                cache[id] = value;

                // At exactly 49 entries, gt() is called on the reader and the reader, shared key
                // and token references are cleared under the cache lock; the next miss reopens the
                // stream.
                if (cache.Count == 49)
                {
                    bool releaseTaken = false;
                    ConcurrentDictionary<int, string> releaseLock = cache;
                    try
                    {
                        Monitor.Enter(releaseLock, ref releaseTaken);
                        if (reader != null)
                        {
                            reader.gt();
                            reader = null;
                            sharedKey = null;
                            publicKeyToken = null;
                        }
                    }
                    finally
                    {
                        if (releaseTaken) Monitor.Exit(releaseLock);
                    }
                }
            }

            return value;
        }
    }

    static AssemblyName GetAssemblyName(Assembly asm)
    {
        try { return asm.GetName(); }
        catch { return new AssemblyName(asm.FullName); }
    }

    static byte[] GetPublicKeyToken(AssemblyName asmName)
    {
        byte[] array = asmName.GetPublicKeyToken();
        // An empty token is treated as none, matching the test IntegrityCheck applies.
        if (array != null && array.Length == 0) array = null;
        return array;
    }

    /// <summary>
    /// Fills target from source starting at sourceIndex. Every eighth item, a control byte supplies
    /// flags, low bit first. A clear flag copies one literal byte. A set flag reads two bytes:
    /// length (first &gt;&gt; 2) + 3 and a 10-bit distance back into target. For example, 0x08 0x05
    /// means length 5, distance 5. The method stops when target is full, or returns early if a
    /// distance points before the start.
    /// </summary>
    static void Decompress(byte[] source, int sourceIndex, byte[] target)
    {
        int written = 0;
        int flag;
        int bits = 0;
        flag = 128;
        int len = target.Length;
        while (written < len)
        {
            // flag starts at 128, so the first shift reaches 0x100 and a control byte is read
            // before any item.
            if ((flag = flag << 1) == 0x100)
            {
                flag = 0x1;
                bits = source[sourceIndex++];
            }

            if ((bits & flag) != 0)
            {
                int length = (source[sourceIndex] >> 2) + 3;
                int distance = (source[sourceIndex] << 8 | source[sourceIndex + 1]) & 0x3FF;
                sourceIndex += 0x2;
                int back = written - distance;
                if (back < 0) return;
                // Copying one byte at a time lets a distance shorter than the length repeat recent
                // output; for example, distance 1 with length 4 repeats the last byte four times.
                while ((length = length - 1) >= 0 && written < len)
                    target[written++] = target[back++];
            }
            else target[written++] = source[sourceIndex++];
        }
    }
    #endregion
    private sealed partial class ResourceReader
    {
        Stream stream;
        byte[] buffer;
        #region Constructors

        public ResourceReader(Stream stream)
        {
            this.stream = stream;
            this.buffer = new byte[4];
        }
        #endregion
    }
}
