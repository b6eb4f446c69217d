/*
 * Computes a cached 64-bit value from the executing assembly's identity and from the metadata
 * tokens of nested types. ComputeFingerprint returns 0 unless both the calling assembly and a
 * stack frame check point back into this assembly. Under a lock on the shared state object, it
 * either reuses the stored value or builds a byte buffer, hashes it, XORs in a fixed constant and
 * stores the result. Zero means both "not yet computed" and "rejected".
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class AssemblyFingerprint
{
    private static FingerprintState state = new FingerprintState();

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long ComputeFingerprint()
    {
        if (Assembly.GetCallingAssembly() != typeof(AssemblyFingerprint).Assembly) return 0L;
        if (!IsCallerTrusted()) return 0L;

        lock (state)
        {
            var fingerprint = state.GetValue();

            // Zero marks a value that has not been computed, so a result that comes out as zero
            // after the XOR would be computed again on every call.
            if (fingerprint == 0L)
            {
                var assembly = Assembly.GetExecutingAssembly();

                var buffer = new List<byte>();

                AssemblyName assemblyName;
                try
                {
                    assemblyName = assembly.GetName();
                }
                catch
                {
                    // If GetName throws, the name is rebuilt by parsing the assembly's full name.
                    assemblyName = new AssemblyName(assembly.FullName);
                }

                byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
                // An empty token and a missing one both contribute no bytes.
                if (publicKeyToken is { Length: 0 }) publicKeyToken = null;
                if (publicKeyToken != null)
                {
                    buffer.AddRange(publicKeyToken);
                }

                buffer.AddRange(Encoding.Unicode.GetBytes(assemblyName.Name));

                int typeToken = GetTypeToken(typeof(AssemblyFingerprint));
                int moduleToken = ModuleMarker.GetToken();
                // The eight token bytes are interleaved in a fixed order. Changing that order
                // changes every resulting value.
                buffer.Add((byte)(typeToken >> 8));
                buffer.Add((byte)(moduleToken >> 16));
                buffer.Add((byte)(typeToken >> 24));
                buffer.Add((byte)(moduleToken >> 8));
                buffer.Add((byte)(typeToken >> 16));
                buffer.Add((byte)(moduleToken >> 24));
                buffer.Add((byte)(typeToken >> 0));
                buffer.Add((byte)(moduleToken >> 0));
                int count = buffer.Count;
                ulong hash = 0;

                // Each byte is added in and then mixed by shifts of 20 and 12. Each buffer byte is
                // zeroed once it has been consumed, so the buffer holds only zeros when the loop
                // ends.
                for (int i = 0; i != count; ++i)
                {
                    hash += buffer[i];
                    hash += (hash << 20);
                    hash ^= (hash >> 12);
                    buffer[i] = (byte)0;
                }

                // A final three-step mix runs after the last byte; the unsigned result is then
                // reinterpreted as a long.
                hash += (hash << 6);
                hash ^= (hash >> 22);
                hash += (hash << 30);

                fingerprint = (long)hash;
                fingerprint ^= 8303182329747095914L;

                state.SetValue(fingerprint);
            }

            return fingerprint;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool IsCallerTrusted()
    {
        if (!CheckCallerFrame()) return false;

        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool CheckCallerFrame()
    {
        var stackTrace = new StackTrace();
        // Frame 0 is this method, frame 1 is IsCallerTrusted and frame 2 is ComputeFingerprint, so
        // frame 3 is the caller being checked. NoInlining keeps those frames separate so that the
        // index holds.
        var frame = stackTrace.GetFrame(3);
        var method = frame?.GetMethod();
        var declaringType = method?.DeclaringType;

        // A frame declared on RuntimeMethodHandle, a frame with no declaring type, or one from
        // another assembly fails the check.
        if (declaringType == typeof(RuntimeMethodHandle)) return false;

        if (declaringType == null) return false;

        if (declaringType.Assembly != typeof(AssemblyFingerprint).Assembly) return false;

        return true;
    }

    private static int GetTypeToken(Type type)
    {
        // MetadataToken (ECMA-335 metadata row ID) is identical across CLR versions and idempotent,
        // unlike the raw RuntimeTypeHandle pointer which changes on every process start due to ASLR.
        return type.MetadataToken;
    }

    private sealed partial class FingerprintState
    {
        private int lowPart;
        private int highPart;

        /// <summary>
        /// Starts the stored value at zero, the "not computed" marker.
        /// </summary>
        internal FingerprintState()
        {
            this.SetValue(0L);
        }
    }

    private sealed class SeedCalculator
    {
        public SeedCalculator()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int CalculateSeed()
        {
            // Combines the metadata tokens of several nested marker types and one fixed constant
            // into a single int.
            return HashMixer.Combine(GetTypeToken(typeof(SeedCalculator)), HashMixer.Fold(HashMixer.Mix(GetTypeToken(typeof(MethodMarker)), GetTypeToken(typeof(ModuleMarker))), HashMixer.Fold(GetTypeToken(typeof(TypeMarker)) ^ 1785708070, MethodMarker.GetToken())));
        }
    }

    private sealed partial class ModuleMarker
    {
        public ModuleMarker()
        {
        }
    }

    private sealed class ReservedMarker
    {
        public ReservedMarker()
        {
        }
    }

    private sealed class TypeMarker
    {
        public TypeMarker()
        {
        }
    }

    private sealed class PlaceholderMarker
    {
        public PlaceholderMarker()
        {
        }
    }

    private sealed partial class MethodMarker
    {
        public MethodMarker()
        {
        }
    }
}
