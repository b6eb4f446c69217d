/*
 * Produces a 64-bit token from the executing assembly's identity, builds it on the first accepted
 * call and keeps it in a shared TokenState under a lock. A caller from another assembly, or one
 * whose stack frame three levels up is not declared in this assembly, gets zero, and nothing is
 * built for it. The token hashes the public key token, the assembly name and eight bytes taken
 * from two ints. ResourceStrings.Lookup XORs the token's low 32 bits into its stream key, so any
 * change to these inputs changes that key.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Collections.Generic;
using System.Threading;

internal static partial class IntegrityCheck
{
    /// <summary>
    /// Every call shares this instance as both the lock object and the holder of the built token;
    /// it is created once, when the class initializes.
    /// </summary>
    static TokenState tokenState = new TokenState();
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static Int64 GetIntegrityToken()
    {
        // Both checks run before the lock is taken, so a rejected caller returns 0 without
        // touching the shared state.
        if (Assembly.GetCallingAssembly() != typeof(IntegrityCheck).Assembly
            || !IsCallerValid()) return 0x0;

        UInt64 hash;
        List<byte> bytes;
        int index;
        int typeToken;
        int markerValue;
        Assembly asm;
        byte[] keyToken;
        AssemblyName name;
        TokenState lockObject;
        int count;
        Int64 token, result;
        Monitor.Enter(lockObject = tokenState);
        try
        {
            token = tokenState.bs();
            // A zero from bs() starts the build, and the finished token is passed to bs(token);
            // once bs() no longer yields zero, later callers under the lock skip straight to the
            // result.
            if (token == 0x0)
            {
                asm = Assembly.GetExecutingAssembly();
                bytes = new List<byte>();
                try { name = asm.GetName(); }
                catch { name = new AssemblyName(asm.FullName); }
                keyToken = name.GetPublicKeyToken();
                // An empty key token counts as no token, so an unsigned assembly adds only the
                // UTF-16 bytes of its name.
                if (keyToken != null && keyToken.Length == 0x0) keyToken = null;

                if (keyToken != null) bytes.AddRange(keyToken);
                bytes.AddRange(Encoding.Unicode.GetBytes(name.Name));

                typeToken = GetMetadataToken(typeof(IntegrityCheck));
                markerValue = TokenMarkerOne.bx();
                // Interleaves the bytes of the type's metadata token (order 1, 3, 2, 0) with those
                // of the marker value (order 2, 1, 3, 0). Reordering these lines changes the hash.
                bytes.Add((byte)(typeToken >> 8));
                bytes.Add((byte)(markerValue >> 16));
                bytes.Add((byte)(typeToken >> 24));
                bytes.Add((byte)(markerValue >> 8));
                bytes.Add((byte)(typeToken >> 16));
                bytes.Add((byte)(markerValue >> 24));
                bytes.Add((byte)(typeToken));
                bytes.Add((byte)(markerValue));

                count = bytes.Count;
                hash = 0x0UL;
                // Each byte is added, then mixed by a shift-add and a shift-xor, then overwritten
                // with zero in the list; ulong arithmetic wraps on overflow. Three more mixing
                // steps follow the loop.
                for (index = 0; index != count; index++)
                {
                    hash += bytes[index];
                    hash += hash << 20;
                    hash ^= hash >> 0xC;
                    bytes[index] = 0x0;
                }
                hash += hash << 0x6;
                hash ^= hash >> 0x16;
                hash += hash << 30;
                token = (Int64)hash;
                // The hash is reinterpreted as signed and XORed with a fixed constant before it is
                // stored.
                token ^= -5977343791231826651L;
                tokenState.bs(token);
            }

            result = token;
        }
        finally { Monitor.Exit(lockObject); }

        return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static Boolean IsCallerValid()
    {
        if (!CheckCallerFrame()) return false;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static Boolean CheckCallerFrame()
    {
        StackTrace trace = new StackTrace();
        // Frame 0 is CheckCallerFrame, 1 IsCallerValid, 2 GetIntegrityToken and 3 its caller.
        // NoInlining on all three methods keeps that count fixed.
        StackFrame frame = trace.GetFrame(3);
        MethodBase method = frame == null ? null : frame.GetMethod();
        Type declaringType = method == null ? null : method.DeclaringType;
        // Rejects a frame declared on RuntimeMethodHandle, and any frame without a method or
        // declaring type, including when the stack is shorter than four frames and GetFrame
        // returns null.
        if (declaringType == typeof(RuntimeMethodHandle)) return false;
        if (declaringType == null) return false;

        // Only a caller type from this assembly passes, the same assembly test GetIntegrityToken
        // applies to the calling assembly.
        if (declaringType.Assembly != typeof(IntegrityCheck).Assembly) return false;
        return true;
    }

    static Int32 GetMetadataToken(Type type)
        => type.MetadataToken;

    private sealed partial class TokenState
    {
        Int32 first;
        Int32 second;
        #region Constructors

        /// <summary>
        /// Passes 0L to bs, the same zero GetIntegrityToken treats as "not yet built".
        /// </summary>
        internal TokenState()
        {
            this.bs(0L);
        }
        #endregion
    }

    private sealed class ProbeCheck
    {
        #region Constructors

        public ProbeCheck()
        {
        }
        #endregion
        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Int32 Probe()
            => s.bu(GetMetadataToken(typeof(ProbeCheck)),
                s.bw(s.bv(GetMetadataToken(typeof(TokenMarkerFive)), GetMetadataToken(typeof(TokenMarkerOne))),
                s.bw(GetMetadataToken(typeof(TokenMarkerThree)) ^ unchecked(-~-~~-~-~-~1460706066),
                    TokenMarkerFive.cc())));
        #endregion
    }
    private sealed partial class TokenMarkerOne
    {
        #region Constructors

        public TokenMarkerOne() { }
        #endregion
    }
    private sealed class TokenMarkerTwo
    {
        #region Constructors

        public TokenMarkerTwo() { }
        #endregion
    }
    private sealed class TokenMarkerThree
    {
        #region Constructors

        public TokenMarkerThree() { }
        #endregion
    }
    private sealed class TokenMarkerFour
    {
        #region Constructors

        public TokenMarkerFour() { }
        #endregion
    }
    private sealed partial class TokenMarkerFive
    {
        #region Constructors

        public TokenMarkerFive() { }
        #endregion
    }

}
