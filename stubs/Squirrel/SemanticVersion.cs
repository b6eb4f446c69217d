// Part of the Squirrel stand-in: the NuGet.SemanticVersion type its API hands out, with the members
// DalmeLio calls (construction, comparison, text).
using System;

namespace NuGet
{
    public sealed class SemanticVersion : IComparable<SemanticVersion>, IEquatable<SemanticVersion>
    {
        public SemanticVersion(int major, int minor, int build, string specialVersion)
        {
            Version = new Version(major, minor, build, 0);
            SpecialVersion = specialVersion ?? string.Empty;
        }

        public Version Version { get; }

        /// <summary>The pre-release label ("beta1"), or empty for a release.</summary>
        public string SpecialVersion { get; }

        /// <summary>A pre-release sorts before the release of the same number.</summary>
        public int CompareTo(SemanticVersion other)
        {
            if (other is null)
                return 1;
            int result = Version.CompareTo(other.Version);
            if (result != 0)
                return result;
            if (SpecialVersion.Length == 0 && other.SpecialVersion.Length == 0)
                return 0;
            if (SpecialVersion.Length == 0)
                return 1;
            if (other.SpecialVersion.Length == 0)
                return -1;
            return string.Compare(SpecialVersion, other.SpecialVersion, StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(SemanticVersion other) => CompareTo(other) == 0;

        public override bool Equals(object obj) => obj is SemanticVersion other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Version, SpecialVersion.ToUpperInvariant());

        public override string ToString()
        {
            var text = $"{Version.Major}.{Version.Minor}.{Version.Build}";
            return SpecialVersion.Length == 0 ? text : text + "-" + SpecialVersion;
        }

        public static bool operator >(SemanticVersion a, SemanticVersion b) => Compare(a, b) > 0;
        public static bool operator <(SemanticVersion a, SemanticVersion b) => Compare(a, b) < 0;
        public static bool operator >=(SemanticVersion a, SemanticVersion b) => Compare(a, b) >= 0;
        public static bool operator <=(SemanticVersion a, SemanticVersion b) => Compare(a, b) <= 0;
        public static bool operator ==(SemanticVersion a, SemanticVersion b) => Compare(a, b) == 0;
        public static bool operator !=(SemanticVersion a, SemanticVersion b) => Compare(a, b) != 0;

        private static int Compare(SemanticVersion a, SemanticVersion b)
        {
            if (a is null)
                return b is null ? 0 : -1;
            return a.CompareTo(b);
        }
    }
}
