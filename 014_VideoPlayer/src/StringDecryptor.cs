/*
 * Turns integer ids into strings stored in an embedded manifest resource, caching them in a
 * ConcurrentDictionary that also serves as the lock. The first miss opens the resource, reads its
 * key header, and derives a key from _seed, AssemblyFingerprint.ComputeFingerprint and a
 * ThreadAffineStore enumeration. Every miss then seeks to a position computed from the id and
 * reads an optional key, a length word carrying flags, and the payload. Outside the lock, the
 * payload is XOR-decoded with a chained keystream, optionally XORed with the public key token,
 * optionally decompressed, and read as 8-bit or UTF-16 text.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class StringDecryptor
{
    /// <summary>
    /// Per-entry key length used when there is no shared key. A value of -1 means each entry stores
    /// its own length before its key.
    /// </summary>
    private static short _keyLength;
    private static int _state;
    private static byte[] _publicKeyToken;
    private static byte[] _sharedKey;
    private static ConcurrentDictionary<int, string> _cache;
    private static int _seed;
    private static Options _options;
    /// <summary>
    /// Saved result of the setup derivation. Later misses reuse it as keyMix, and it also unmasks
    /// per-entry key bytes.
    /// </summary>
    private static int _derivedKey;
    /// <summary>
    /// Null until the first miss, and null again after the cache reaches 42 entries. A null reader
    /// selects the setup branch.
    /// </summary>
    private static ResourceStreamReader _reader;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringDecryptor()
    {
        int seedBase = 1646425522;
        int seedMask = 896075883 ^ seedBase;
        _cache = new ConcurrentDictionary<int, string>();
        _options = Options.Enabled | _options;
        _seed += -~-~~-(-~~(462188396 - seedBase - seedMask));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        string value;
        if (_cache.TryGetValue(id, out value))
            return value;

        return GetString(id, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string GetString(int id, bool addToCache)
    {
        int mixA = 1859408449;
        int mixB = 1652094659 - mixA;
        string result;
        bool retry = false;

        while (true)
        {
            // From the second pass on, the cache is checked again; this matters after a redirect
            // entry has replaced id and restarted the loop.
            if (retry && _cache.TryGetValue(id, out result))
                return result;
            retry = true;

            int keyMix;
            int length;
            int flags;
            int state;
            int marker;
            int check;
            byte[] key;
            byte[] data;
            byte[] tokenKey;

            // All reads of the reader, keys and state happen under this lock. The values needed
            // afterwards are copied into locals before the lock is released.
            lock (_cache)
            {
                if (_reader == null)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    _state |= -1654102975 ^ mixA ^ mixB;

                    var resourceName = new StringBuilder();
                    int chunk = -2105600310 - mixA - mixB;
                    // The resource name is built from two UTF-16 characters per int, with the high
                    // or low half first as each line orders them.
                    resourceName.Append((char)chunk).Append((char)(chunk >> 16));
                    chunk = -1115018942 + mixA + mixB;
                    resourceName.Append((char)(chunk >> 16)).Append((char)chunk);
                    chunk = (2105317059 ^ mixA) - mixB;
                    resourceName.Append((char)chunk).Append((char)(chunk >> 16));
                    chunk = mixA + -1114822329 + mixB;
                    resourceName.Append((char)(chunk >> 16)).Append((char)chunk);
                    chunk = -2105534781 - mixA - mixB;
                    resourceName.Append((char)chunk).Append((char)(chunk >> 16));

                    Stream stream = assembly.GetManifestResourceStream(resourceName.ToString());
                    _reader = new ResourceStreamReader(stream);

                    short sharedKeyLength = (short)(_reader.ReadInt16() ^ (short)~-~-~-(-~~-~((mixA ^ 1653553889) + mixB)));
                    // A non-zero first word is the length of one shared key, read right away. Zero
                    // means a second word gives the per-entry key length instead.
                    if (sharedKeyLength == 0)
                        _keyLength = (short)(_reader.ReadInt16() ^ (short)(-~~-(-~-~-~~(2066729664 - mixA ^ mixB))));
                    else
                        _sharedKey = _reader.ReadBytes(sharedKeyLength);

                    AssemblyName assemblyName = GetAssemblyName(assembly);
                    _publicKeyToken = GetPublicKeyToken(assemblyName);

                    // _seed is read once and then zeroed. Only the low 32 bits of the fingerprint
                    // enter keyMix.
                    keyMix = _seed;
                    _seed = 0;
                    long fingerprint = AssemblyFingerprint.ComputeFingerprint();
                    keyMix ^= (int)(uint)fingerprint;
                    keyMix ^= -805025722 + mixA - mixB;

                    int hash = keyMix;
                    int carry = 0;
                    // Each value from the enumeration is folded in with a running carry: hash ^=
                    // value - carry, then carry += hash >> 1. The finally releases the source even
                    // if MoveNext throws.
                    IValueSource<int> source = ((ValueHolderBase<int>)new ThreadAffineStore.ThreadBoundValue(2066722237 - mixA | mixB) { Tag = hash }).GetEnumerator();
                    try
                    {
                        while (((IItemCursor)source).MoveNext())
                        {
                            int value = source.GetValue();
                            hash ^= value - carry;
                            carry += hash >> 1;
                        }
                    }
                    finally
                    {
                        if (source != null)
                            source.Release();
                    }

                    int scaled = hash * (mixA + -1652089366 + mixB) % (1624783792 - mixA ^ mixB);
                    int offsetKey = scaled - (mixA + -417705076 - mixB) ^ (mixA ^ -466534530) + mixB;
                    keyMix ^= (mixA + -2066089105 ^ mixB) + -~-~-~~-~-~(2066721933 - mixA | mixB);
                    keyMix ^= ~-(-~-~-~~-~((mixA ^ -273124313) + mixB));
                    keyMix += offsetKey;
                    _derivedKey = keyMix;

                    _state = _state & (-1920530001 + mixA ^ mixB) ^ 1652101447 - mixA - mixB;
                    if (((int)_options & ~-(-~~-~-~(-1652094678 + mixA + mixB))) == 0)
                        _state = 1652056441 - mixA ^ mixB;
                }
                else
                {
                    keyMix = _derivedKey;
                }

                // In this state no entry is read, and a fixed three-character string is returned
                // instead.
                if (_state == -1652050697 + mixA + mixB)
                {
                    char[] fallback = new char[3];
                    fallback[0] = (char)(-1653541221 ^ mixA ^ mixB);
                    fallback[1] = '0';
                    fallback[2] = (char)(1652094747 - mixA - mixB);
                    return new string(fallback);
                }

                // The stream position is computed from id and keyMix. That position is then also
                // XORed into the key-length and length words read for this entry.
                int position = id ^ mixA + 391483829 + mixB ^ keyMix;
                position ^= 1756646150 - mixA ^ mixB;
                _reader.GetStream().Position = position;

                if (_sharedKey != null)
                {
                    key = _sharedKey;
                }
                else
                {
                    short entryKeyLength;
                    if (_keyLength == -1)
                        entryKeyLength = (short)(_reader.ReadInt16() ^ mixA + -2066716945 - mixB ^ position);
                    else
                        entryKeyLength = _keyLength;

                    if (entryKeyLength == 0)
                    {
                        key = null;
                    }
                    else
                    {
                        key = _reader.ReadBytes(entryKeyLength);
                        // Key bytes are unmasked with _derivedKey in little-endian order, cycling
                        // every four bytes: i = 0 and i = 4 use bits 0-7, and i = 5 uses bits
                        // 8-15.
                        for (int i = 0; i != key.Length; i++)
                            key[i] ^= (byte)(_derivedKey >> ((i & 3) << 3));
                    }
                }

                length = _reader.ReadInt32() ^ position ^ ~-~-(-~~-~(692662537 ^ mixA ^ mixB)) ^ keyMix;
                // This length value marks a redirect. Four bytes are assembled with byte 1
                // highest, then 3, 0, 2 (A0 B1 C2 D3 becomes 0xB1D3A0C2), XORed with the negated
                // mixed id to give a new id, and the loop restarts.
                if (length == (mixA + -1652094661 | mixB))
                {
                    byte[] redirect = _reader.ReadBytes(4);
                    id = 657911538 - mixA ^ mixB ^ keyMix;
                    id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
                    continue;
                }

                state = _state;
                marker = mixA + -2065114425 - mixB;
                check = state - 12;
                // flags keeps the whole word for the three flag tests below, while length keeps
                // only the masked part used as the payload size.
                flags = length;
                length &= (1921976636 ^ mixA) + mixB;
                data = _reader.ReadBytes(length);
                // Keys are held in locals here because the reset at 42 entries can null the shared
                // fields once the lock is released.
                tokenKey = _publicKeyToken;
            }

            bool narrowText = (flags & (1115223747 - mixA ^ mixB)) != 0;
            bool compressed = (flags & (493942467 ^ mixA) - mixB) != 0;
            bool skipCache = (flags & -1154503233 - mixA + mixB) != 0;

            byte keyByte = key[1];
            int dataLength = data.Length;
            // The chain is seeded from the payload length and key[1]. With 4 bytes and key[1] =
            // 0x10, it is 15 ^ 23 = 0x18.
            byte previous = (byte)(11 + dataLength ^ 7 + keyByte);
            uint generator = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
            ushort keyStream = 0;
            // The generator steps on every second byte, and its high 16 bits are used low byte
            // first. Since + binds tighter than ^, each output byte is key[1] ^ stored byte ^ (3 +
            // previous stored byte) ^ keystream byte.
            for (int i = 0; i < dataLength; i++)
            {
                if ((i & 1) == 0)
                {
                    generator = generator * (uint)(-1653361346 ^ mixA ^ mixB) + (uint)(1654625670 - mixA - mixB);
                    keyStream = (ushort)(generator >> 16);
                }

                byte streamByte = (byte)keyStream;
                keyStream >>= 8;
                byte current = data[i];
                data[i] = (byte)(keyByte ^ current ^ 3 + previous ^ streamByte);
                previous = current;
            }

            // The token pass runs exactly when token presence and the state test disagree. Byte i
            // uses token[i & 7] rotated left three bits, so 0x81 becomes 0x0C.
            if ((tokenKey != null) != (state != marker))
            {
                for (int i = 0; i < length; i++)
                {
                    byte tokenByte = tokenKey[7 & i];
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    data[i] = (byte)(data[i] ^ tokenByte);
                }
            }

            byte[] plain;
            int plainLength;
            if (!compressed)
            {
                plain = data;
                plainLength = length;
            }
            else
            {
                // A compressed payload begins with its unpacked length, with bytes ordered 1, 0,
                // 3, 2 from high to low, and Decompress starts reading at index 4.
                plainLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                plain = new byte[plainLength];
                Decompress(data, 4, plain);
            }

            // For 8-bit text each byte widens to one char; otherwise the whole buffer is read as
            // UTF-16 little-endian.
            if (narrowText && check == marker - 12)
            {
                var chars = new char[plainLength];
                for (int i = 0; i < plainLength; i++)
                    chars[i] = (char)plain[i];
                result = new string(chars);
            }
            else
            {
                result = Encoding.Unicode.GetString(plain, 0, plain.Length);
            }

            check += (-1653541188 ^ mixA ^ mixB) + (3 & check) << 5;
            // When the updated check value misses its expected value, the decoded text is dropped
            // and a formatted number is returned in its place.
            if (check != marker - 12 + (1652094786 - mixA - mixB + (marker - 12 & 3) << 5))
            {
                int number = length + id ^ (1656616887 ^ mixA) + mixB ^ check & mixA + -2066720946 - mixB;
                var format = new StringBuilder();
                int formatChar = 2066722327 - mixA + mixB;
                format.Append((char)(byte)formatChar);
                result = number.ToString(format.ToString());
            }

            if (!skipCache & addToCache)
            {
                // Interning makes equal results share one instance. Entries flagged skipCache, and
                // calls with addToCache false, are returned without being stored.
                result = string.Intern(result);
                _cache[id] = result;

                // At exactly 42 cached entries, the stream is closed and the key material dropped.
                // The inner null test lets only one thread do this.
                if (_cache.Count == 42)
                {
                    lock (_cache)
                    {
                        if (_reader != null)
                        {
                            _reader.Close();
                            _reader = null;
                            _sharedKey = null;
                            _publicKeyToken = null;
                        }
                    }
                }
            }

            return result;
        }
    }

    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        try
        {
            return assembly.GetName();
        }
        catch
        {
            return new AssemblyName(assembly.FullName);
        }
    }

    private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
    {
        var token = assemblyName.GetPublicKeyToken();
        // An empty token becomes null, so callers need only test for null.
        if (token != null && token.Length == 0) token = null;
        return token;
    }

    /// <summary>
    /// Expands a back-reference stream into target. Each flag byte governs the next eight items,
    /// lowest bit first: a clear bit copies one literal byte, and a set bit reads a two-byte
    /// reference.
    /// </summary>
    private static void Decompress(byte[] source, int sourceIndex, byte[] target)
    {
        int targetIndex = 0;
        int flagBit = 128;
        int flagByte = 0;
        int targetLength = target.Length;

        while (targetIndex < targetLength)
        {
            // flagBit starts at 128, so the first pass shifts it to 256 and reads a flag byte
            // before any item.
            if ((flagBit = flagBit << 1) == 256)
            {
                flagBit = 1;
                flagByte = source[sourceIndex++];
            }

            if ((flagByte & flagBit) != 0)
            {
                // Bytes 0x0C 0x05 give count (0x0C >> 2) + 3 = 6 and distance 0x0C05 & 1023 = 5,
                // so six bytes are copied starting five back.
                int count = (source[sourceIndex] >> 2) + 3;
                int distance = (source[sourceIndex] << 8 | source[sourceIndex + 1]) & 1023;
                sourceIndex += 2;

                int copyIndex = targetIndex - distance;
                // A distance reaching before the start of target stops decoding and leaves the
                // rest of target zero.
                if (copyIndex < 0)
                    return;

                // Copying byte by byte lets a reference overlap its own output to repeat a short
                // run. The copy also stops at the end of target.
                while (--count >= 0 && targetIndex < targetLength)
                    target[targetIndex++] = target[copyIndex++];
            }
            else
            {
                target[targetIndex++] = source[sourceIndex++];
            }
        }
    }

    private sealed partial class ResourceStreamReader
    {
        private Stream _stream;

        private byte[] _buffer;

        public ResourceStreamReader(Stream stream)
        {
            _stream = stream;
            _buffer = new byte[4];
        }
    }
}
