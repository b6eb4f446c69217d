namespace Koofr
{
    /// <summary>
    /// "/"-separated paths within a Koofr mount, "/" being the mount's root.
    /// </summary>
    internal static class PathHelper
    {
        /// <summary>"/a" and "b" give "/a/b"; "/" and "b" give "/b".</summary>
        public static string Combine(string folder, string name)
        {
            if (string.IsNullOrEmpty(folder))
                folder = "/";
            return folder.TrimEnd('/') + "/" + name;
        }

        /// <summary>"/a/b" gives "/a"; "/a" and "/" give "/".</summary>
        public static string GetParent(string path)
        {
            var trimmed = (path ?? string.Empty).TrimEnd('/');
            var index = trimmed.LastIndexOf('/');
            return index <= 0 ? "/" : trimmed.Substring(0, index);
        }
    }
}
