/*
 * Computes a 64-bit value from this assembly's identity and caches it in the shared
 * FingerprintState under that object's lock. The inputs are the public key token (if any), the
 * simple name as UTF-16, and interleaved bytes of a type metadata token and AssemblyMarker's
 * marker value. ComputeFingerprint returns 0 unless its caller belongs to this same assembly. That
 * is checked twice: by GetCallingAssembly, and by a stack walk through IsTrustedCaller and
 * IsCalledFromOwnAssembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class AssemblyFingerprint
{
    private static FingerprintState _state = new FingerprintState();

    /// <summary>
    /// NoInlining keeps this method as its own stack frame, which the frame index in
    /// IsCalledFromOwnAssembly depends on.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long ComputeFingerprint()
    {
        if (
            (Assembly.GetCallingAssembly() != typeof(AssemblyFingerprint).Assembly) ||
            !IsTrustedCaller()
        ) return 0;

        lock (_state)
        {
            // A stored value of zero is read as "not computed yet", so the hash below runs again.
            long fingerprint = _state.Value();

            if (fingerprint == 0)
            {
                var assembly = Assembly.GetExecutingAssembly();
                var bytes = new List<byte>();

                AssemblyName assemblyName;
                try
                {
                    assemblyName = assembly.GetName();
                }
                catch
                {
                    assemblyName = new AssemblyName(assembly.FullName);
                }

                var token = assemblyName.GetPublicKeyToken();
                // An empty token is treated like a missing one, so an unsigned assembly adds no
                // token bytes.
                if (token != null && token.Length == 0)
                    token = null;
                if (token != null)
                    bytes.AddRange(token);

                bytes.AddRange(Encoding.Unicode.GetBytes(assemblyName.Name));

                int typeToken = GetMetadataToken(typeof(AssemblyFingerprint));
                int markerValue = AssemblyMarker.GetMarkerValue();
                // The byte order is fixed. With a type token of 0x02000005, the type bytes go out
                // as 0x00, 0x02, 0x00, 0x05 in the 1st, 3rd, 5th and 7th slots, and the marker
                // bytes fill the even slots. Any reordering changes the hash.
                bytes.Add((byte)(typeToken >> 8));
                bytes.Add((byte)(markerValue >> 16));
                bytes.Add((byte)(typeToken >> 24));
                bytes.Add((byte)(markerValue >> 8));
                bytes.Add((byte)(typeToken >> 16));
                bytes.Add((byte)(markerValue >> 24));
                bytes.Add((byte)typeToken);
                bytes.Add((byte)markerValue);

                var count = bytes.Count;
                var hash = 0ul;

                // Each byte is folded in with an add, a shift-add and a shift-xor, all wrapping in
                // the default unchecked context, and is then zeroed in the list.
                for (int i = 0; i != count; ++i)
                {
                    hash += bytes[i];
                    hash += hash << 20;
                    hash ^= hash >> 12;
                    bytes[i] = 0;
                }

                hash += hash << 6;

                hash ^= hash >> 22;
                hash += hash << 30;

                fingerprint = (long)hash;
                fingerprint ^= -6252716226515583098L;
                _state.Value(fingerprint);
            }

            return fingerprint;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsTrustedCaller()
    {
        return IsCalledFromOwnAssembly();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsCalledFromOwnAssembly()
    {
        var trace = new StackTrace();

        // Frame 0 is this method, 1 is IsTrustedCaller and 2 is ComputeFingerprint, so frame 3 is
        // the code that called ComputeFingerprint. A missing frame gives false.
        var frame = trace.GetFrame(3);

        var method = frame?.GetMethod();
        var declaringType = method?.DeclaringType;

        return
            declaringType != typeof(RuntimeMethodHandle)
            && declaringType != null
            && declaringType.Assembly == typeof(AssemblyFingerprint).Assembly;
    }

    private static int GetMetadataToken(Type type)
    {
        return type.MetadataToken;
    }

    private sealed partial class FingerprintState
    {
        private int _low;

        private int _high;

        internal FingerprintState()
        {
            Value(0L);
        }
    }

    /// <summary>
    /// Combines the metadata tokens of three marker types and of this class with ExecutionMarker's
    /// marker value through HashMath.
    /// </summary>
    private sealed class TypeHashCalculator
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeTypeHash()
        {
            return HashMath.Combine(
                GetMetadataToken(typeof(TypeHashCalculator)),
                HashMath.Mix(
                    HashMath.Merge(GetMetadataToken(typeof(ExecutionMarker)), GetMetadataToken(typeof(AssemblyMarker))),
                    HashMath.Mix(GetMetadataToken(typeof(EntryMarker)) ^ ~unchecked(-(-~-~~-(-~~1885828465))), ExecutionMarker.GetMarkerValue())));
        }
    }

    private sealed partial class AssemblyMarker
    {
    }

    private sealed class ModuleMarker
    {
    }

    private sealed class EntryMarker
    {
    }

    private sealed class ResourceMarker
    {
    }

    private sealed partial class ExecutionMarker
    {
    }
}
