using DalmeLio.Core.Misc;

namespace Koofr
{
    /// <summary>
    /// "/"-separated paths within a Koofr mount, "/" being the mount's root.
    /// </summary>
    internal static class PathHelper
    {
        /// <summary>"/a" and "b" give "/a/b"; "/" and "b" give "/b".</summary>
        public static string Combine(string folder, string name) => CommonHelper.PathCombine(folder, name);

        /// <summary>"/a/b" gives "/a"; "/a" gives "/".</summary>
        public static string GetParent(string path) => CommonHelper.GetParent(path);
    }
}
