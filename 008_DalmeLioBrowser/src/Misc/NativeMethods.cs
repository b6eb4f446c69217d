using System;
using System.IO;

namespace DalmeLio.Browser.Misc
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Whether two item ids are paths on the same volume, as Explorer decides between moving
        /// (same volume) and copying a dropped file. Ids that are not rooted local paths (cloud
        /// ids) are never on the same volume, so dropping them copies.
        /// </summary>
        public static bool IsSameDrive(string firstId, string secondId)
        {
            if (string.IsNullOrEmpty(firstId) || string.IsNullOrEmpty(secondId))
                return false;

            try
            {
                if (!Path.IsPathFullyQualified(firstId) || !Path.IsPathFullyQualified(secondId))
                    return false;

                var firstRoot = Path.GetPathRoot(firstId);
                var secondRoot = Path.GetPathRoot(secondId);
                return !string.IsNullOrEmpty(firstRoot)
                       && string.Equals(firstRoot, secondRoot, StringComparison.OrdinalIgnoreCase);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
