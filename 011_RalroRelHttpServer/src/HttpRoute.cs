/*
 * Compiles one route's path pattern into an anchored, case-insensitive regular expression and a
 * rank used for ordering. Literal characters are escaped, "*" becomes ".*" and adds 100, and each
 * "{name}" becomes a one-segment capture group and adds 10. For example, "/items/{id}" yields
 * ^/items/(?<v0>[^/]+)$ with rank 10. TryMatch checks the method and path and fills the request's
 * BoundVariables. Invoke calls the method by reflection and returns its task.
 */
using System;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RalroRel.HttpServer
{
    /// <summary>
    /// One HttpMethodAttribute on a controller method: the HTTP method, the path pattern turned
    /// into a regular expression, and the method to call.
    /// </summary>
    internal class HttpRoute
    {
        private readonly Regex _pattern;
        private readonly string[] _variables;

        public HttpRoute(string httpMethod, string path, MethodInfo method)
        {
            HttpMethod = httpMethod;
            Path = path;
            Method = method;

            // An empty or null path becomes "/", and a missing leading slash is added, so "save"
            // and "/save" compile alike. The Path property keeps the text as given.
            var normalized = string.IsNullOrEmpty(path) ? "/" : path;
            if (!normalized.StartsWith("/"))
            {
                normalized = "/" + normalized;
            }

            var regex = new StringBuilder("^");
            var variables = new System.Collections.Generic.List<string>();
            var i = 0;
            while (i < normalized.Length)
            {
                var c = normalized[i];
                if (c == '*')
                {
                    regex.Append(".*");
                    Rank += 100;
                    i++;
                }
                else if (c == '{')
                {
                    // The name is the text up to the first following '}' and may be empty. Groups
                    // are named v0, v1… rather than by the name, so any name text is allowed. If
                    // two placeholders share a name, the later value wins in BoundVariables.
                    var end = normalized.IndexOf('}', i);
                    if (end < 0)
                    {
                        throw new ArgumentException("Unclosed '{' in route \"" + path + "\".");
                    }
                    var name = normalized.Substring(i + 1, end - i - 1);
                    var group = "v" + variables.Count;
                    variables.Add(name);
                    regex.Append("(?<").Append(group).Append(">[^/]+)");
                    Rank += 10;
                    i = end + 1;
                }
                else
                {
                    regex.Append(Regex.Escape(c.ToString()));
                    i++;
                }
            }
            regex.Append("$");

            _pattern = new Regex(regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            _variables = variables.ToArray();
        }

        public string HttpMethod { get; }

        public string Path { get; }

        public MethodInfo Method { get; }

        /// <summary>
        /// Lower is more specific: plain paths are tried before ones with "{name}", and those
        /// before ones with "*".
        /// </summary>
        public int Rank { get; }

        /// <summary>
        /// Checks method and path; on a match the "{name}" values go into BoundVariables.
        /// </summary>
        public bool TryMatch(HttpServerRequest request)
        {
            // A method mismatch returns before the regex runs, leaving BoundVariables untouched.
            if (!string.Equals(HttpMethod, request.Method, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var match = _pattern.Match(request.Path);
            if (!match.Success)
            {
                return false;
            }

            for (var i = 0; i < _variables.Length; i++)
            {
                request.BoundVariables[_variables[i]] = match.Groups["v" + i].Value;
            }
            return true;
        }

        public Task Invoke(object controller, HttpRequestArgs args)
        {
            try
            {
                // A null returned task counts as completed. The unwrapped
                // TargetInvocationException makes a synchronous throw in the handler body arrive
                // as a faulted task carrying the handler's own exception.
                return (Task)Method.Invoke(controller, new object[] { args }) ?? Task.CompletedTask;
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                return Task.FromException(ex.InnerException);
            }
        }
    }
}
