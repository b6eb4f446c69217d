using System;
using System.Text.RegularExpressions;

namespace DalmeLio.Core.Misc
{
    public sealed class ServerAddress
    {
        // Userinfo splits on the FIRST colon so passwords can contain colons.
        private static readonly Regex _uriPattern = new Regex(
            @"^(?<scheme>[A-Za-z][A-Za-z0-9+\-.]*)://(?:(?<userinfo>[^/@?#]*)@)?(?<host>\[[^\]]+\]|[^:/?#\[\]]+)(?::(?<port>\d+))?(?<path>/[^?#]*)?",
            RegexOptions.CultureInvariant);

        private ServerAddress() { }

        public string Scheme { get; private set; }
        public string Host { get; private set; }
        public int? Port { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }
        public string Folder { get; private set; }
        public string Path { get; private set; }

        /// <summary>True if <see cref="Scheme"/> matches any of <paramref name="schemes"/>, case-insensitively.</summary>
        public bool HasScheme(params string[] schemes)
        {
            if (Scheme == null) return false;
            foreach (var candidate in schemes)
            {
                if (string.Equals(Scheme, candidate, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        public static ServerAddress Parse(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return null;

            var match = _uriPattern.Match(input.Trim());
            if (!match.Success) return null;

            var result = new ServerAddress
            {
                Host = match.Groups["host"].Value.Trim('[', ']')
            };

            if (match.Groups["scheme"].Success)
                result.Scheme = match.Groups["scheme"].Value.ToLowerInvariant();

            // A port outside 1 to 65535, or one too large for an int, leaves Port null and does
            // not fail the parse. For example, :0 or :70000 gives no port.
            if (match.Groups["port"].Success
                && int.TryParse(match.Groups["port"].Value, out var portNumber)
                && portNumber > 0 && portNumber <= 65535)
            {
                result.Port = portNumber;
            }

            if (match.Groups["userinfo"].Success)
            {
                var userinfo = match.Groups["userinfo"].Value;
                // Splitting at the first colon means user:pa:ss gives the user name user and the
                // password pa:ss.
                var separator = userinfo.IndexOf(':');
                var username = separator < 0 ? userinfo : userinfo.Substring(0, separator);
                var password = separator < 0 ? null : userinfo.Substring(separator + 1);
                if (username.Length > 0) result.Username = UnescapeSafely(username);
                // An empty password, as in user:@host, stays null; an empty user name also stays
                // null.
                if (!string.IsNullOrEmpty(password)) result.Password = UnescapeSafely(password);
            }

            if (match.Groups["path"].Success)
            {
                // The path is decoded once, before both forms are derived, so /my%20dir/ becomes
                // /my dir/.
                var rawPath = UnescapeSafely(match.Groups["path"].Value);
                var trimmed = rawPath.TrimEnd('/');
                result.Folder = ExtractFolder(rawPath);
                // A path made only of slashes, such as /, leaves both Path and Folder null.
                result.Path = trimmed.Length > 0 ? trimmed : null;
            }

            return result;
        }

        /// <summary>
        /// Folder = parent of the last path segment, but only when the segment looks
        /// like a file name (has an extension); otherwise the path itself.
        /// </summary>
        private static string ExtractFolder(string path)
        {
            if (string.IsNullOrEmpty(path) || path == "/") return null;
            // A trailing slash marks a folder, so /a/b/ gives /a/b without looking at the last
            // segment.
            if (path.EndsWith("/")) return path.TrimEnd('/');

            var slash = path.LastIndexOf('/');
            var lastSegment = path.Substring(slash + 1);
            var dot = lastSegment.LastIndexOf('.');
            // The dot must be neither the first nor the last character of the segment. report.txt
            // counts as a file; .hidden and name. do not, so /a/.hidden is returned whole.
            var hasFileExtension = dot > 0 && dot < lastSegment.Length - 1;
            if (!hasFileExtension) return path;

            var parent = path.Substring(0, slash);
            // A file directly under the root, such as /file.txt, has an empty parent and so gives
            // a null Folder; /a/b/file.txt gives /a/b.
            return parent.Length > 0 ? parent : null;
        }

        private static string UnescapeSafely(string value)
        {
            // A value that Uri.UnescapeDataString rejects is returned unchanged instead of failing
            // Parse.
            try { return Uri.UnescapeDataString(value); }
            catch { return value; }
        }
    }
}
